/*
 * Round-trips a player profile through its data form and checks the encrypted storage format. The
 * first test changes a starter profile, converts it to data, adds a card id the library lacks, and
 * reads it back. The second test checks SecureStorage blobs: their header, that they open with the
 * right key, and that any change, another device's key, or a cut-short blob makes TryDecrypt fail.
 */
using System.Linq;
using System.Text;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class ProfileTests
    {
        readonly CardLibrary _library = Library();

        [Fact]
        public void A_profile_survives_ToData_and_FromData()
        {
            var profile = PlayerProfile.NewStarter(_library, Faction.Corporations);
            profile.Euros = 12; profile.Diamonds = 3; profile.Revision = 9; profile.AccountId = "acc";
            // RestoreProgress takes attack picks, defense picks, pending picks and xp in that
            // order, as the last assertion reads them back.
            profile.Collection.Last().RestoreProgress(2, 1, 3, 44);

            var data = profile.ToData();
            // "gone" is not in the library; the id check below still matches the original
            // collection, so FromData leaves such entries out instead of failing.
            data.cards = data.cards.Append(new OwnedCardData { id = "gone" }).ToArray();
            var back = PlayerProfile.FromData(data, _library);

            Assert.Equal((12, 3, 9, "acc"), (back.Euros, back.Diamonds, back.Revision, back.AccountId));
            Assert.Equal(profile.Collection.Select(c => c.Definition.Id), back.Collection.Select(c => c.Definition.Id));
            var card = back.Collection.Last();
            Assert.Equal((2, 1, 3, 44), (card.AttackPicks, card.DefensePicks, card.PendingPicks, card.Xp));
        }

        [Fact]
        public void SecureStorage_opens_only_its_own_unchanged_blob()
        {
            // The master key comes from a secret plus a device id, so another device id yields a
            // key that must not open this blob.
            var key = SecureStorage.DeriveMasterKey("secret", "device-1");
            var plain = Encoding.UTF8.GetBytes("{\"euros\":5}");

            var blob = SecureStorage.Encrypt(plain, key);

            // Every blob begins with the four ASCII bytes NBP1; the profile file written by the
            // game is checked for the same header.
            Assert.Equal("NBP1", Encoding.ASCII.GetString(blob, 0, 4));
            Assert.True(SecureStorage.TryDecrypt(blob, key, out var opened));
            Assert.Equal(plain, opened);
            // Encrypting the same bytes twice must give different blobs, so equal saves cannot be
            // spotted by comparing files.
            Assert.NotEqual(blob, SecureStorage.Encrypt(plain, key));

            var changed = (byte[])blob.Clone();
            // Flipping a single bit past the header is enough to make the blob refuse to open.
            changed[30] ^= 1;
            Assert.False(SecureStorage.TryDecrypt(changed, key, out _));
            Assert.False(SecureStorage.TryDecrypt(blob, SecureStorage.DeriveMasterKey("secret", "device-2"), out _));
            // A blob cut to 60 bytes must also fail rather than yield partial data.
            Assert.False(SecureStorage.TryDecrypt(blob.Take(60).ToArray(), key, out _));
        }
    }
}
