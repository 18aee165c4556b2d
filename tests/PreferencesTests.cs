/*
 * Drives the software upgrade preferences of a started SwupPersist and the boot guard of
 * SecureOSPersistor, checking what lands in the REM file, whether the guard directory exists and
 * when change handlers run. Handlers run on another thread, so each test waits on a SemaphoreSlim
 * that the handler releases, bounded by Timeout.
 */
using System;
using System.IO;
using System.Threading;
using Ixvera.IFace.Swup;
using Xunit;

namespace Ixvera.Ctlrsvc.Swup.Tests
{
    public class PreferencesTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static ISwupSoftwareUpgradePersistor Start(string preferences = Rem.Preferences)
        {
            return Rem.Start(preferences: preferences).getSoftwareUpgradePersistor();
        }

        private static SemaphoreSlim Notified(ISwupSoftwareUpgradePersistor preferences)
        {
            var notified = new SemaphoreSlim(0);
            preferences.OnValueChangedHandler += () => notified.Release();
            return notified;
        }

        [Fact]
        public void StartsInStepWithRem()
        {
            // Starting on a stored 2 reads back as NextBootOnly, rewrites the stored value to 1
            // and creates the guard, so Init brings REM and the guard into line.
            ISwupSoftwareUpgradePersistor preferences = Start(Rem.Preferences.Replace("'1244' value='0'", "'1244' value='2'"));
            Assert.Equal(BootFromUsbEnabled.NextBootOnly, preferences.GetUsbInstallationOnBootDisabled());
            Assert.Equal(new[] { "1" }, Rem.Stored(1244));
            Assert.True(Directory.Exists(Rem.Guard));

            preferences.SetUsbInstallationOnBootDisabled(BootFromUsbEnabled.OffByDefault);
            Assert.Equal(new[] { "0" }, Rem.Stored(1244));
            // A guard made by hand while the stored value is 0 is removed by the next module
            // start.
            Directory.CreateDirectory(Rem.Guard);
            Rem.Run();
            Assert.False(Directory.Exists(Rem.Guard));
        }

        [Theory]
        [InlineData(1244)]
        [InlineData(1245)]
        [InlineData(1246)]
        public void MissingPreferenceAsserts(int attributeId)
        {
            // Renaming the id to 0 leaves that attribute absent, and the start is expected to
            // throw.
            Assert.Throws<InvalidOperationException>(() => Start(Rem.Preferences.Replace("'" + attributeId + "'", "'0'")));
        }

        [Fact]
        public void UsbInstallationOnBootIsStoredGuardedAndNotifiedOncePerChange()
        {
            ISwupSoftwareUpgradePersistor preferences = Start();
            SemaphoreSlim notified = Notified(preferences);
            preferences.SetUsbInstallationOnBootDisabled(BootFromUsbEnabled.NextBootOnly);
            Assert.True(notified.Wait(Timeout));
            Assert.Equal(new[] { "1" }, Rem.Stored(1244));
            Assert.True(Directory.Exists(Rem.Guard));

            // Setting the value the option already has must not notify.
            preferences.SetUsbInstallationOnBootDisabled(BootFromUsbEnabled.NextBootOnly);
            // a handler added now is called by the next change only, after every notification scheduled before it
            SemaphoreSlim next = Notified(preferences);
            preferences.SetUsbInstallationOnBootDisabled(BootFromUsbEnabled.OnAlways);
            Assert.True(next.Wait(Timeout));
            // The first Wait took the count from 1 to 0, and only the OnAlways change adds one; a
            // notification for the unchanged value would leave the count at 2.
            Assert.Equal(1, notified.CurrentCount);
            Assert.Equal(BootFromUsbEnabled.OnAlways, preferences.GetUsbInstallationOnBootDisabled());
            Assert.Equal(new[] { "2" }, Rem.Stored(1244));
            // Unlike NextBootOnly, OnAlways leaves no guard directory.
            Assert.False(Directory.Exists(Rem.Guard));
        }

        [Fact]
        public void HansiplastConfirmationIsStoredAndNotified()
        {
            ISwupSoftwareUpgradePersistor preferences = Start();
            SemaphoreSlim notified = Notified(preferences);
            preferences.EnableHansiPlastConfirmation(true);
            Assert.True(notified.Wait(Timeout));
            Assert.True(preferences.IsHansiPlastConfirmationEnabled());
            Assert.Equal(new[] { "true" }, Rem.Stored(1245));
        }

        [Fact]
        public void HansiplastStatusIsStoredAsItsRemNumber()
        {
            ISwupSoftwareUpgradePersistor preferences = Start();
            preferences.SetHansiPlastStatus(HansiPlastStatus.MachineRejected);
            // MachineRejected is stored as 3, the same number as RemHansiplastStatusEnum.rejected.
            Assert.Equal(new[] { "3" }, Rem.Stored(1246));
            Assert.Equal(HansiPlastStatus.MachineRejected, preferences.GetHansiPlastStatus());

            // A stored 7 has no HansiPlastStatus counterpart, so reading it throws with the
            // message below.
            preferences = Start(Rem.Preferences.Replace("'1246' value='0'", "'1246' value='7'"));
            Assert.Equal("Hansi rem to swup translation does not exists", Assert.Throws<InvalidOperationException>(() => preferences.GetHansiPlastStatus()).Message);
        }

        [Fact]
        public void HandlersRunOnTheActiveObjectsThreadAndRemovedOnesDoNot()
        {
            ISwupSoftwareUpgradePersistor preferences = Start();
            bool removedCalled = false;
            OnSecurityValueChanged removed = () => removedCalled = true;
            preferences.OnValueChangedHandler += removed;
            int handlerThread = 0;
            var notified = new SemaphoreSlim(0);
            preferences.OnValueChangedHandler += () =>
            {
                handlerThread = Environment.CurrentManagedThreadId;
                notified.Release();
            };
            // This handler is removed before any change happens, so it must never be called.
            preferences.OnValueChangedHandler -= removed;

            preferences.EnableHansiPlastConfirmation(true);
            Assert.True(notified.Wait(Timeout));
            // handlerThread is read only after Wait returns, which orders the read after the
            // handler's write.
            Assert.NotEqual(Environment.CurrentManagedThreadId, handlerThread);
            Assert.False(removedCalled);
        }

        [Fact]
        public void SecureBootCreatesAndRemovesTheGuard()
        {
            Rem.NewFolder();
            var persistor = new SecureOSPersistor();
            // Enabled creates the guard directory, and IsSecure then reports the boot as not
            // secure.
            persistor.SecureBoot(BootFromUsbEnabled.Enabled);
            Assert.True(Directory.Exists(Rem.Guard));
            Assert.False(persistor.IsSecure());

            persistor.SecureBoot(BootFromUsbEnabled.Disabled);
            Assert.False(Directory.Exists(Rem.Guard));
            Assert.True(persistor.IsSecure());
        }

        [Fact]
        public void SecureBootFailuresAreReported()
        {
            Rem.NewFolder();
            var persistor = new SecureOSPersistor();
            // With a file inside the guard directory, switching to Disabled leaves the directory
            // in place and no exception escapes.
            string file = Path.Combine(Directory.CreateDirectory(Rem.Guard).FullName, "file");
            File.WriteAllText(file, "");
            TextWriter standardError = Console.Error;
            var error = new StringWriter();
            // Diagnostic messages go to Console.Error, so it is captured here and restored in
            // finally for the tests that follow.
            Console.SetError(error);
            try
            {
                persistor.SecureBoot(BootFromUsbEnabled.Disabled);
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains("EOSTUSDINSTALLSERVICEPROTECTIONOFF", error.ToString());
            Assert.True(Directory.Exists(Rem.Guard));

            // Pointing the guard folder at a file puts the guard path under that file, so creating
            // the guard fails with an IOException, which, unlike the removal failure, propagates
            // to the caller.
            Environment.SetEnvironmentVariable("INSTALLATION_GUARDS_DIR", file);
            Assert.ThrowsAny<IOException>(() => persistor.SecureBoot(BootFromUsbEnabled.Enabled));
        }
    }
}
