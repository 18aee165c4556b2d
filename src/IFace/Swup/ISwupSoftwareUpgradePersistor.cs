using System;

namespace Ixvera.IFace.Swup
{
    /// <summary>
    /// Software upgrade preferences stored on REM.
    /// </summary>
    public interface ISwupSoftwareUpgradePersistor : IDisposable
    {
        /// <summary>Stores the USB installation on boot option.</summary>
        void SetUsbInstallationOnBootDisabled(BootFromUsbEnabled value);

        /// <summary>Gets the USB installation on boot option.</summary>
        BootFromUsbEnabled GetUsbInstallationOnBootDisabled();

        /// <summary>Stores the hansiplast confirmation.</summary>
        void EnableHansiPlastConfirmation(bool value);

        /// <summary>Gets the hansiplast confirmation.</summary>
        bool IsHansiPlastConfirmationEnabled();

        /// <summary>Stores the hansiplast status.</summary>
        void SetHansiPlastStatus(HansiPlastStatus status);

        /// <summary>Gets the hansiplast status.</summary>
        HansiPlastStatus GetHansiPlastStatus();

        /// <summary>Called when a preference is changed.</summary>
        event OnSecurityValueChanged OnValueChangedHandler;
    }
}
