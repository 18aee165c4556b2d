using System;
using System.IO;

using Ixvera.Stushd.Swup;
using Ixvera.Stushd.InstallService;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Swup;

namespace Ixvera.Ctlrsvc.Swup
{
    /// <summary>
    /// Defines secure os mode for inital stusd installation
    /// </summary>
    public sealed class SecureOSPersistor
    {
        private readonly IInstallationGuards mGuards;
        /// <summary>
        /// Constructor to preconfigure, install, guards class
        /// </summary>
        /// <param name="guards">installation guards instance</param>
        public SecureOSPersistor(IInstallationGuards guards)
        {
            Dus.Assert(guards != null, "Installation guard cannot be null");
            mGuards = guards;
        }

        /// <summary>
        /// Default constructor, creats installation guarder.
        /// </summary>
        public SecureOSPersistor()
        {
            Dus.Trace2("Secure OS persistor");
            mGuards = new InstallationGuards();
        }

        /// <summary>
        /// Creates the directory that guards booting from USB / SD.
        /// </summary>
        private void EnableSecureBoot()
        {
            Dus.Trace1();
            try
            {
                Directory.CreateDirectory(mGuards.BootFromUsbEnabledDirectory);
            }
            catch (Exception exc)
            {
                Dus.FatalException(exc);
            }
        }

        /// <summary>
        /// Erases the directory that guards booting from USB / SD.
        /// </summary>
        private void DisableSecureBoot()
        {
            Dus.Trace1();

            try
            {
                if (Directory.Exists(mGuards.BootFromUsbEnabledDirectory))
                {
                    Directory.Delete(mGuards.BootFromUsbEnabledDirectory);
                }
            }
            catch (Exception e)
            {
                Dus.Trace1("Disabling secure on boot failed:" + e.Message);
                Dus.SDSMessage(String.Format("Disabling secure on boot failed reason: {0}", e.Message), Dus.SDSMsg.EOSTUSDINSTALLSERVICEPROTECTIONOFF);
            }
        }

        /// <summary>
        /// Returns true if STUSD is secure - means boot from usb / sd is 
        /// blocked by service
        /// </summary>
        public bool IsSecure()
        {
            Dus.Trace1();
            return mGuards.IsBootFromUsbDisabled();
        }

        /// <summary>
        /// Enables or disables secure on start.
        /// </summary>
        /// <param name="value">BootFromUsbEnabled.Enabled if mode should be 
        /// enabled BootFromUsbEnabled.Disabled if mode should be disabled</param>
        public void SecureBoot(BootFromUsbEnabled value)
        {
            Dus.Trace1(String.Format("Secure boot enabling:{0}", value));
            if (value == BootFromUsbEnabled.Enabled)
            {
                EnableSecureBoot();
            }
            else
            {
                DisableSecureBoot();
            }
        }
    }
}
