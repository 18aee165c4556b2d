using System;
using System.Linq;
using Ixvera.IFace.Swup;
using Xunit;

namespace Ixvera.Ctlrsvc.Swup.Tests
{
    public class RemSettingsTests
    {
        /// <summary>
        /// Wraps the given modification fragments in the named resource. With no arguments it
        /// yields an empty list, which the empty-list test relies on.
        /// </summary>
        private static string BstList(params string[] modifications)
        {
            return "<Resource name='RES_LIST_BST_MODIFICATIONS'>" + string.Concat(modifications) + "</Resource>";
        }

        /// <summary>
        /// Each modification carries its id under attribute 76, name "N"+id under 62, description
        /// "D"+id under 333 and enabled flag under 92, so the expected strings in the tests can be
        /// built from the id alone.
        /// </summary>
        private static string Bst(int id, bool enabled)
        {
            // Concatenating a bool writes "True" or "False" with a capital letter, which is why
            // untouched entries keep that casing in the stored values later.
            return "<Resource><Attribute id='76' value='" + id + "'/><Attribute id='62' value='N" + id + "'/><Attribute id='333' value='D" + id
                + "'/><Attribute id='92' value='" + enabled + "'/></Resource>";
        }

        private static string Describe(BstModification bm)
        {
            return bm.Id + " " + bm.Name + " " + bm.Description + " " + bm.Enabled;
        }

        [Fact]
        public void ListsBstModificationsInFileOrderWithTheEnabledOne()
        {
            SwupPersist module = Rem.Start(BstList(Bst(5, false), Bst(3, true), Bst(9, false)));
            // The enabled out value is the id of the single enabled entry (3 here), not its index
            // in the list.
            Assert.Equal(new[] { "5 N5 D5 False", "3 N3 D3 True", "9 N9 D9 False" }, module.GetAvailableBstModifications(out int enabled).Select(Describe));
            Assert.Equal(3, enabled);
            Assert.Equal(3, module.GetEnabledBstModification());
        }

        [Fact]
        public void EmptyBstListGivesNoneEnabled()
        {
            SwupPersist module = Rem.Start(BstList());
            Assert.Empty(module.GetAvailableBstModifications(out int enabled));
            // With no entries, the out value is -1 rather than 0, so callers can tell "none
            // enabled" apart from a real id.
            Assert.Equal(-1, enabled);
        }

        [Fact]
        public void ReadsOneBstModificationById()
        {
            SwupPersist module = Rem.Start(BstList(Bst(1, false), Bst(2, true)));
            Assert.Equal("2 N2 D2 True", Describe(module.GetBstModification(2)));
        }

        [Fact]
        public void EnableAndDisableWriteOnlyThatModification()
        {
            SwupPersist module = Rem.Start(BstList(Bst(1, false), Bst(2, true), Bst(3, false)));
            module.DisableBstModification(2);
            module.EnableBstModification(3);
            Assert.Equal(3, module.GetEnabledBstModification());
            Assert.False(module.GetBstModification(2).Enabled);
            // Entry 1 was never written and keeps its fixture text "False". Entries 2 and 3 were
            // written by the module in lowercase, giving "false" and "true".
            Assert.Equal(new[] { "False", "false", "true" }, Rem.Stored(92));
        }

        [Fact]
        public void BstModificationErrorsAssert()
        {
            SwupPersist module = Rem.Start(BstList(Bst(1, true), Bst(2, true)));
            Assert.Equal("Only one BST modification can be enabled at the same time",
                Assert.Throws<InvalidOperationException>(() => module.GetAvailableBstModifications(out int enabled)).Message);
            // The by-id read, enable and disable all report the same not-found message for an id
            // absent from the list.
            foreach (Action<int> job in new Action<int>[] { id => module.GetBstModification(id), module.EnableBstModification, module.DisableBstModification })
            {
                Assert.Equal("Bst modification with id 7 not found on REM", Assert.Throws<InvalidOperationException>(() => job(7)).Message);
            }
        }

        [Fact]
        public void ReadsHansiplastSettingsAndResetState()
        {
            // Attribute 1175 holds "1", and the three reset-state checks below expect only the
            // register-state one to be true for that value.
            SwupPersist module = Rem.Start("<Resource name='RES_SYSTEMCONFIG'><Attribute id='687' value='true'/><Attribute id='1174' value='false'/>"
                + "<Attribute id='1175' value='1'/></Resource>");
            Assert.True(module.IsHansiplastEnabled());
            Assert.False(module.IsRestoreHansiBackupAllowed());
            Assert.False(module.CheckResetHansiPlastInStartState());
            Assert.True(module.CheckResetHansiPlastInRegisterState());
            Assert.False(module.CheckResetHansiPlastInInfraRegisterState());
        }

        [Fact]
        public void MissingResourcesAssert()
        {
            // Starting with no resources makes both the system-config read and the modification
            // read throw their own not-found messages.
            SwupPersist module = Rem.Start();
            Assert.Equal("RES_SYSTEMCONFIG not found", Assert.Throws<InvalidOperationException>(() => module.IsHansiplastEnabled()).Message);
            Assert.Equal("BST_MODIFICATIONS not found", Assert.Throws<InvalidOperationException>(() => module.GetEnabledBstModification()).Message);
        }

        [Fact]
        public void ReadsControllerIdentity()
        {
            SwupPersist module = Rem.Start(services: "<Attribute id='219' value='00:11:22:33:44:55'/><Attribute id='140' value='en'/><Resource name='RES_OS_SOFTWARE_VERSION'>"
                + "<Attribute id='119' value='1'/><Attribute id='121' value='2'/><Attribute id='448' value='3'/><Attribute id='120' value='4'/></Resource>");
            Assert.Equal("00:11:22:33:44:55", module.GetMacAddressFromRem());
            Assert.Equal(new Version(1, 2, 3, 4), module.GetOsVersionFromRem());
            // The version string joins the four version parts from the software-version resource
            // with the language value under attribute 140.
            Assert.Equal("1.2.3.4.en", module.GetOsVersionStringFromRem());
        }
    }
}
