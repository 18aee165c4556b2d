/*
 * Runs the module through init, disconnect and terminate, and between init and disconnect prints
 * settings read through the persistence interface that Connector holds. The module object drives
 * the phases, but every read goes through the Connector singleton, so those reads depend on a
 * module being registered there by then.
 */
using System;
using Ixvera.IFace.Swup;

namespace Ixvera.Ctlrsvc.Swup.Example
{
    /// <summary>
    /// Does the module host's part: starts SwupPersist, prints what it reads from REM and stops it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the module's phases and prints its settings.
        /// </summary>
        public static void Main()
        {
            var module = new SwupPersist();
            Console.WriteLine("Init confirmed: " + module.RunInit());

            // Connector returns whatever SetISwupPersist last stored, or null before any
            // registration or after ClearISwupPersist, so this lookup must come after RunInit.
            ISwupPersist persist = Connector.GetInstance().GetISwupPersist();
            int idEnabledModification;
            // The enabled id comes back through the out parameter, separate from each entry's own
            // Enabled flag, and is printed only after the loop.
            foreach (BstModification bm in persist.GetAvailableBstModifications(out idEnabledModification))
            {
                Console.WriteLine("BST modification " + bm.Id + ": " + bm.Name + " (" + bm.Description + "), enabled: " + bm.Enabled);
            }
            Console.WriteLine("Enabled BST modification: " + idEnabledModification);
            Console.WriteLine("Hansiplast enabled: " + persist.IsHansiplastEnabled());
            Console.WriteLine("Restore hansi backup allowed: " + persist.IsRestoreHansiBackupAllowed());
            Console.WriteLine("Hansiplast reset state: start " + persist.CheckResetHansiPlastInStartState()
                + ", register " + persist.CheckResetHansiPlastInRegisterState()
                + ", infra register " + persist.CheckResetHansiPlastInInfraRegisterState());
            Console.WriteLine("MAC address: " + persist.GetMacAddressFromRem());
            Console.WriteLine("OS version: " + persist.GetOsVersionStringFromRem());

            // Upgrade preferences are reached through the persist module rather than through
            // Connector.
            ISwupSoftwareUpgradePersistor preferences = persist.getSoftwareUpgradePersistor();
            Console.WriteLine("USB installation on boot: " + preferences.GetUsbInstallationOnBootDisabled());
            Console.WriteLine("Hansiplast confirmation: " + preferences.IsHansiPlastConfirmationEnabled());
            Console.WriteLine("Hansiplast status: " + preferences.GetHansiPlastStatus());

            // Disconnect and terminate run only after every read, in this order.
            Console.WriteLine("Disconnect confirmed: " + module.RunDisconnect());
            Console.WriteLine("Terminate confirmed: " + module.RunTerminate());
        }
    }
}
