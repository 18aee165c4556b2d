// Stand-in for the install service's guards (Ixvera.Stushd.InstallService): the guard is the directory BootFromUsbEnabled
// under the folder named by INSTALLATION_GUARDS_DIR, the system's temp folder when unset.
using System;
using System.IO;
using Ixvera.Stushd.InstallService;

namespace Ixvera.Stushd.InstallService
{
    /// <summary>
    /// The install service's guards.
    /// </summary>
    public interface IInstallationGuards
    {
        /// <summary>The directory whose presence allows booting from USB / SD.</summary>
        string BootFromUsbEnabledDirectory { get; }

        /// <summary>True while booting from USB / SD is blocked.</summary>
        bool IsBootFromUsbDisabled();
    }
}

namespace Ixvera.Stushd.Swup
{
    /// <summary>
    /// The install service's guards in the folder named by INSTALLATION_GUARDS_DIR.
    /// </summary>
    public sealed class InstallationGuards : IInstallationGuards
    {
        /// <summary>The directory whose presence allows booting from USB / SD.</summary>
        public string BootFromUsbEnabledDirectory
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("INSTALLATION_GUARDS_DIR");
                return Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "BootFromUsbEnabled");
            }
        }

        /// <summary>True while the guard directory does not exist.</summary>
        public bool IsBootFromUsbDisabled()
        {
            return !Directory.Exists(BootFromUsbEnabledDirectory);
        }
    }
}
