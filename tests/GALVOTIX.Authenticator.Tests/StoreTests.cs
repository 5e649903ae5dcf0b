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

            Assert.True(store.RemoveUserPasscode());
            Assert.False(store.IsPasscode());
            Assert.False(store.IsSamePasscode("2468"));
        }

        [Fact]
        public void LegacyStoreMovesInOnceAndItsSourceIsRemoved()
        {
            string isolatedStorage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage");
            string legacy = WriteLegacyCardList(Path.Combine(isolatedStorage, "old", "first"), "first cards");
            DataMigrationHelper.ResetMigrationState();

            Assert.True(new DataMigrationHelper().TryMigrateFromPhysicalPath());

            using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null))
            using (var reader = new StreamReader(store.OpenFile("cardstore/cardlist.dat", FileMode.Open)))
            {
                Assert.Equal("first cards", reader.ReadToEnd());
            }
            Assert.False(Directory.Exists(legacy));

            // Later data is left where it is: migration is tried once a run.
            string later = WriteLegacyCardList(Path.Combine(isolatedStorage, "old", "second"), "second cards");
            Assert.True(new DataMigrationHelper().TryMigrateFromPhysicalPath());
            Assert.True(File.Exists(Path.Combine(later, "cardstore", "cardlist.dat")));
        }

        private static string WriteLegacyCardList(string folder, string text)
        {
            Directory.CreateDirectory(Path.Combine(folder, "cardstore"));
            File.WriteAllText(Path.Combine(folder, "cardstore", "cardlist.dat"), text);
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
