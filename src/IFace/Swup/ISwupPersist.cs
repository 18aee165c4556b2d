using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Swup
{
    /// <summary>
    /// SWUP2 persistence: the controller's settings on REM.
    /// </summary>
    public interface ISwupPersist
    {
        /// <summary>Gets the software upgrade preferences.</summary>
        ISwupSoftwareUpgradePersistor getSoftwareUpgradePersistor();

        /// <summary>Lists the BST modifications and gives the id of the enabled one, -1 if none.</summary>
        List<BstModification> GetAvailableBstModifications(out int idEnabledModification);

        /// <summary>Gets the id of the enabled BST modification, -1 if none.</summary>
        int GetEnabledBstModification();

        /// <summary>Gets the BST modification with the given id.</summary>
        BstModification GetBstModification(int id);

        /// <summary>Enables the BST modification with the given id.</summary>
        void EnableBstModification(int id);

        /// <summary>Disables the BST modification with the given id.</summary>
        void DisableBstModification(int id);

        /// <summary>True if hansiplast is enabled.</summary>
        bool IsHansiplastEnabled();

        /// <summary>True if restoring a hansi backup is allowed.</summary>
        bool IsRestoreHansiBackupAllowed();

        /// <summary>True if the hansiplast reset state is the start state.</summary>
        bool CheckResetHansiPlastInStartState();

        /// <summary>True if the hansiplast reset state is the register state.</summary>
        bool CheckResetHansiPlastInRegisterState();

        /// <summary>True if the hansiplast reset state is the infra register state.</summary>
        bool CheckResetHansiPlastInInfraRegisterState();

        /// <summary>Gets the controller's MAC address.</summary>
        string GetMacAddressFromRem();

        /// <summary>Gets the controller's OS version.</summary>
        Version GetOsVersionFromRem();

        /// <summary>Gets the controller's OS version with its localized version.</summary>
        string GetOsVersionStringFromRem();
    }
}
