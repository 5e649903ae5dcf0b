using System;
using System.IO;
using System.IO.IsolatedStorage;
using GALVOTIX.Authenticator.Stores;
using Xunit;

namespace GALVOTIX.Authenticator.Tests
{
    public class StoreTests
    {
        [Fact]
        public void PasscodeIsSetCheckedAndRemoved()
        {
            var store = new PasscodeStore();

            Assert.True(store.SaveToUserPasscode("2468"));
            Assert.True(store.IsPasscode());
            Assert.True(store.IsSamePasscode("2468"));
            Assert.False(store.IsSamePasscode("1357"));

            // The hash is salted: the same passcode saved again is stored differently.
            string saved = ReadStoreFile("passcodestore/passcode.dat");
            Assert.True(store.SaveToUserPasscode("2468"));
            Assert.NotEqual(saved, ReadStoreFile("passcodestore/passcode.dat"));

            // A file with the former unsalted hash still unlocks, and is then stored salted.
            WriteStoreFile("passcodestore/passcode.dat", store.SHA256Hash("2468"));
            // A wrong passcode is tried first to show that the old-format file doesn't accept just
            // anything.
            Assert.False(store.IsSamePasscode("1357"));
            Assert.True(store.IsSamePasscode("2468"));
            // After a successful check the file is rewritten in the salted form, which contains a
            // colon.
            Assert.Contains(":", ReadStoreFile("passcodestore/passcode.dat"));
            // The rewritten salted file must still accept the same passcode.
            Assert.True(store.IsSamePasscode("2468"));

            Assert.True(store.RemoveUserPasscode());
            Assert.False(store.IsPasscode());
            Assert.False(store.IsSamePasscode("2468"));
        }

        [Fact]
        public void LegacyStoreMovesInOnceAndItsSourceIsRemoved()
        {
            StartMigrationCase();
            string legacy = WriteLegacyFile(Path.Combine(LegacyFolder, "first"), "cardstore/cardlist.dat", "first cards");

            Assert.True(new DataMigrationHelper().TryMigrateFromPhysicalPath());

            Assert.Equal("first cards", ReadStoreFile("cardstore/cardlist.dat"));
            // The whole legacy folder is deleted once its data has been copied, not just the
            // copied file.
            Assert.False(Directory.Exists(legacy));

            // Later data is left where it is: migration is tried once a run.
            string later = WriteLegacyFile(Path.Combine(LegacyFolder, "second"), "cardstore/cardlist.dat", "second cards");
            // This still returns true, although nothing moves.
            Assert.True(new DataMigrationHelper().TryMigrateFromPhysicalPath());
            Assert.True(File.Exists(Path.Combine(later, "cardstore", "cardlist.dat")));
        }

        [Fact]
        public void MigrationKeepsCurrentDataAndEverySourceFileItDidNotCopy()
        {
            StartMigrationCase();
            WriteStoreFile("cardstore/cardlist.dat", "current cards");
            // The search reaches this folder first; all it holds is already in the current store.
            string first = WriteLegacyFile(Path.Combine(LegacyFolder, "first"), "cardstore/cardlist.dat", "first cards");
            // The current store has no passcode.dat, so this folder's copy is taken. Its
            // cardlist.dat is not taken.
            string second = WriteLegacyFile(Path.Combine(LegacyFolder, "later", "second"), "cardstore/cardlist.dat", "second cards");
            WriteLegacyFile(second, "passcodestore/passcode.dat", "second passcode");

            Assert.True(new DataMigrationHelper().TryMigrateFromPhysicalPath());

            Assert.Equal("current cards", ReadStoreFile("cardstore/cardlist.dat"));
            Assert.Equal("second passcode", ReadStoreFile("passcodestore/passcode.dat"));
            Assert.True(File.Exists(Path.Combine(first, "cardstore", "cardlist.dat")));
            Assert.True(File.Exists(Path.Combine(second, "cardstore", "cardlist.dat")));
            // A source file that was copied is removed; the ones left behind are only those not
            // copied.
            Assert.False(File.Exists(Path.Combine(second, "passcodestore", "passcode.dat")));
        }

        /// <summary>
        /// Each migration case deletes this folder with everything under it.
        /// </summary>
        private static readonly string LegacyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage", "old");

        private static IsolatedStorageFile CurrentStore()
        {
            // The reads and writes here must reach the files that PasscodeStore and
            // DataMigrationHelper use, so this scope has to match theirs.
            return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
        }

        /// <summary>
        /// Empties the current store, removes the legacy folders and lets migration run again.
        /// </summary>
        private static void StartMigrationCase()
        {
            using (var store = CurrentStore())
            {
                // Remove deletes the whole store with all its files and folders.
                store.Remove();
            }
            if (Directory.Exists(LegacyFolder))
            {
                Directory.Delete(LegacyFolder, true);
            }
            // Without this reset, the once-a-run guard would skip migration in the next case.
            DataMigrationHelper.ResetMigrationState();
        }

        private static string ReadStoreFile(string path)
        {
            using (var store = CurrentStore())
            using (var reader = new StreamReader(store.OpenFile(path, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        private static void WriteStoreFile(string path, string text)
        {
            using (var store = CurrentStore())
            {
                // OpenFile will not create missing folders, so the folder is made first. For
                // "cardstore/cardlist.dat" that folder is "cardstore".
                store.CreateDirectory(Path.GetDirectoryName(path));
                using (var writer = new StreamWriter(store.OpenFile(path, FileMode.Create)))
                {
                    writer.Write(text);
                }
            }
        }

        private static string WriteLegacyFile(string folder, string path, string text)
        {
            // The folder chain under the legacy path is created in the same way before the file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
            File.WriteAllText(Path.Combine(folder, path), text);
            // The folder is returned, not the file, so callers can check the folder itself or
            // build other paths in it.
            return folder;
        }

        [Theory]
        [InlineData("GitHub", "galvotix", "github")]                // exact, the icon being the default
        [InlineData("App_Icon_Round", "galvotix", "app_icon_round")] // exact before contained
        [InlineData("My Google Account", "galvotix", "google")]     // contained
        [InlineData("Acme Bank", "galvotix", "galvotix")]           // default
        [InlineData("GitHub", "gitlab", "gitlab")]                  // a known icon comes first
        public void IssuerFindsItsIcon(string issuer, string icon, string member)
        {
            Assert.Equal(member, Issuers.FindMember(issuer, icon));
        }
    }
}
