/*
 * Gives each test its own REM file and guard folder and starts SwupPersist through the module
 * host's phases, checking that Init registers it with the Connector singleton, Disconnect blocks
 * preference access and Terminate unregisters it. Rem keeps the folder in a static field and
 * points process-wide environment variables at it, so tests must not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.Ctlrsvc.Swup.Tests
{
    /// <summary>
    /// Starts SwupPersist as the module host does, on a REM file and a guard folder of the test's own.
    /// </summary>
    internal static class Rem
    {
        /// <summary>
        /// As the preference tests show, attributes 1244, 1245 and 1246 hold the USB installation
        /// on boot option, the hansiplast confirmation and the hansiplast status; all start at zero
        /// or false.
        /// </summary>
        public const string Preferences = "<Attribute id='1244' value='0'/><Attribute id='1245' value='false'/><Attribute id='1246' value='0'/>";

        public static string Folder;

        public static string RemFile
        {
            get
            {
                return Path.Combine(Folder, "rem.xml");
            }
        }

        public static string Guard
        {
            get
            {
                return Path.Combine(Folder, "BootFromUsbEnabled");
            }
        }

        public static void NewFolder()
        {
            // Each call makes a fresh, uniquely named folder, so no guard directory is left over
            // from an earlier test.
            Folder = Directory.CreateTempSubdirectory("swup").FullName;
            Environment.SetEnvironmentVariable("INSTALLATION_GUARDS_DIR", Folder);
        }

        public static SwupPersist Start(string settings = "", string services = "", string preferences = Preferences)
        {
            NewFolder();
            // Preferences go into resource 102 under RES_CTLRSVC_SETTINGS, and settings and
            // services are spliced in as raw XML.
            File.WriteAllText(RemFile, "<Resource><Resource id='160' name='RES_CTLRSVC_SETTINGS'><Resource id='102'>" + preferences
                + "</Resource>" + settings + "</Resource><Resource id='170' name='RES_SERVICES_SETTINGS'>" + services + "</Resource></Resource>");
            Environment.SetEnvironmentVariable("PERSIST_REM_FILE", RemFile);
            return Run();
        }

        /// <summary>
        /// Reuses the current folder and REM file, so a second module starts on whatever the first
        /// one stored.
        /// </summary>
        public static SwupPersist Run()
        {
            var module = new SwupPersist();
            Assert.True(module.RunInit());
            return module;
        }

        /// <summary>
        /// The values of the attribute with the id in the REM file, in file order.
        /// </summary>
        public static string[] Stored(int attributeId)
        {
            // Reads the file rather than a session, so a match shows that a Set was written back
            // to disk.
            return XDocument.Load(RemFile).Descendants("Attribute").Where(a => (string)a.Attribute("id") == attributeId.ToString())
                .Select(a => (string)a.Attribute("value")).ToArray();
        }
    }

    public class ModuleTests
    {
        [Fact]
        public void LifecycleRegistersAndReleasesTheModule()
        {
            SwupPersist module = Rem.Start();
            Assert.Same(module, Connector.GetInstance().GetISwupPersist());
            Assert.NotNull(module.getSoftwareUpgradePersistor());

            Assert.True(module.RunDisconnect());
            Assert.Throws<InvalidOperationException>(() => module.getSoftwareUpgradePersistor());

            Assert.True(module.RunTerminate());
            Assert.Null(Connector.GetInstance().GetISwupPersist());
        }
    }
}
