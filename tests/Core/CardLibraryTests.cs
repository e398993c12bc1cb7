/*
 * Checks that CardLibrary.FromData, fed the shared catalogue from TestCards, keeps cards in file
 * order, reads type, faction and on-destroy effects, and answers lookups by id. It also checks
 * that FromData throws FormatException for a repeated id, an empty id or an unknown type.
 */
using System;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class CardLibraryTests
    {
        [Fact]
        public void FromData_builds_the_catalogue_in_file_order_with_its_effects()
        {
            var library = Library();

            Assert.Equal("bot_station", library.All[0].Id);
            var bomb = library.Get("eco_bomb");
            Assert.Equal(CardType.Combat, bomb.Type);
            Assert.Equal(Faction.Ecologists, bomb.Faction);
            var effect = Assert.Single(bomb.Effects);
            Assert.Equal(EffectTrigger.OnDestroyed, effect.Trigger);
            Assert.Equal(EffectTarget.Destroyer, effect.Target);
            Assert.Equal(EffectAction.ModifyStat, effect.Action);
            // The effect value is a decimal, hence the m on 100.
            Assert.Equal(100m, effect.Value);
            Assert.Empty(library.Get("corp_small").Effects);
            Assert.False(library.TryGet("nothing", out _));
        }

        [Fact]
        public void FromData_refuses_a_repeated_or_missing_id_and_an_unknown_type()
        {
            Assert.Throws<FormatException>(() => CardLibrary.FromData(new[]
                { Card("a", "Combat", "None", 1, 1, 1), Card("a", "Shooter", "None", 1, 1, 1) }));
            // An empty id is what this test treats as a missing one.
            Assert.Throws<FormatException>(() => CardLibrary.FromData(new[] { Card("", "Combat", "None", 1, 1, 1) }));
            Assert.Throws<FormatException>(() => CardLibrary.FromData(new[] { Card("a", "Dragon", "None", 1, 1, 1) }));
        }
    }
}
