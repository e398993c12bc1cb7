/*
 * Tests text lookup, the progression tables, deck strength and stat arithmetic. Loc.Parse is fed a
 * raw language text to show what it keeps. Loc.Load sets a current language and an English
 * fallback, which T and Format then use. ProgressionConfig, DeckStrength and StatCalculator are
 * checked against hand-worked numbers.
 */
using System.Collections.Generic;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class LocTests
    {
        [Fact]
        public void Parse_reads_key_value_lines_and_skips_the_rest()
        {
            // Parse drops the leading byte-order mark and handles both CRLF and LF. It skips
            // comment lines, lines without '=' and lines with an empty key.
            var map = Loc.Parse("\uFEFFa = one\r\n# note\nno equals\n=x\nb=two\\nlines \\\\ \nb2 =  kept ");

            Assert.Equal(new[] { "a", "b", "b2" }, map.Keys);
            // The key is trimmed but the value is kept as written after '=', so its leading space
            // stays.
            Assert.Equal(" one", map["a"]);
            // \n becomes a newline and \\ a single backslash; the trailing space is kept.
            Assert.Equal("two\nlines \\ ", map["b"]);
            Assert.Equal("  kept ", map["b2"]);
        }

        [Fact]
        public void T_falls_back_marks_missing_keys_and_resolves_nested_arguments()
        {
            // The first text is the chosen language; the second is the English fallback for keys
            // the first lacks.
            Loc.Load("bg", "hello=Здравей, {0}!\nstat.attack=атака\nwrapped=[{0}]",
                     "hello=Hello, {0}!\nonly_en=English {0}");
            // Loc is static, so the finally block reloads empty texts to leave no language behind
            // for other tests.
            try
            {
                // An argument starting with @ is looked up as a key itself.
                Assert.Equal("Здравей, атака!", Loc.T("hello", "@stat.attack"));
                Assert.Equal("English 7", Loc.T("only_en", 7));
                // A key found in neither language comes back wrapped in ?? marks; the screen tests
                // check that no such mark shows.
                Assert.Equal("??nowhere??", Loc.T("nowhere"));
                // A nested Msg is formatted first and then passed in as an argument; a bare "@"
                // stays literal.
                Assert.Equal("[Здравей, @!]", Loc.Format(new Msg("wrapped", new Msg("hello", "@"))));
                Assert.Equal("raw", Loc.Format(Msg.Raw("raw")));
                // A decimal argument is printed with a point, 1.5.
                Assert.Equal("[1.5]", Loc.T("wrapped", 1.5m));
            }
            finally { Loc.Load("", ""); }
        }
    }

    public class ProgressionConfigTests
    {
        [Fact]
        public void XpForNext_is_linear_then_grows()
        {
            var config = ProgressionConfig.Default();

            Assert.Equal(20, config.XpForNext(1));
            // Level 0 is priced like level 1.
            Assert.Equal(20, config.XpForNext(0));
            // From level 20 up the price grows faster: 780 at 20, then 885 at 21.
            Assert.Equal(780, config.XpForNext(20));
            Assert.Equal(885, config.XpForNext(21));
        }

        [Fact]
        public void Tier_bounds_are_strict_and_the_last_tier_takes_the_rest()
        {
            var config = ProgressionConfig.Default();

            // At a ratio of 0.74 a win is paid at 0.5; at 0.75 a loss is paid at 0.2.
            Assert.Equal(0.5, config.Multiplier(0.74, true), 3);
            Assert.Equal(0.2, config.Multiplier(0.75, false), 3);
            // Any ratio above the last bound, here 5e6, falls into the last tier.
            Assert.Equal(2.5, config.Multiplier(5e6, true), 3);
            Assert.Equal(10, config.XpReward(1.0, true));
        }

        [Fact]
        public void FromData_keeps_defaults_for_unset_fields_but_takes_zero_rewards()
        {
            // euroWin is set to 0 and rewardCards is left at 0, and both zeros are kept.
            // fuseCopies 1 is not taken and the default 3 stays, while linearB 0 takes effect.
            var config = ProgressionConfig.FromData(new ProgressionData { euroWin = 0, fuseCopies = 1, linearB = 0 });

            Assert.Equal(10, config.XpBase);
            Assert.Equal(5, config.Tiers.Count);
            Assert.Equal(3, config.FuseCopies);
            Assert.Equal(0, config.EuroWin);
            Assert.Equal(0, config.RewardCards);
            // With linearB at 0, the level 1 price becomes 40 instead of the default 20.
            Assert.Equal(40, config.XpForNext(1));
        }
    }

    public class StrengthAndStatsTests
    {
        [Fact]
        public void DeckStrength_averages_all_cards_with_the_five_strongest()
        {
            var library = Library();
            var cards = new List<CardInstance>();
            foreach (var level in new[] { 10, 8, 6, 4, 2, 1 })
            {
                var card = Make(library, "corp_small");
                card.RestoreProgress(level - 1, 0, 0, 0);
                cards.Add(card);
            }
            var hero = Make(library, "hero");

            // The levels are 10, 8, 6, 4, 2 and 1, which sum to 31 over 6 cards. The top five sum
            // to 30 over 5. The strength is the mean of these two averages.
            Assert.Equal((31 / 6.0 + 30 / 5.0) / 2, DeckStrength.Compute(cards), 6);
            Assert.Equal(2, DeckStrength.Points(hero));
            Assert.Equal(10, DeckStrength.Points(Make(library, "magic")));
            // An empty deck has strength 0 rather than a division by zero.
            Assert.Equal(0, DeckStrength.Compute(new CardInstance[0]));
        }

        [Fact]
        public void StatCalculator_adds_then_multiplies_then_adds_when_attacking()
        {
            var modifiers = new[]
            {
                new StatModifier(Stat.Attack, ModifierKind.AddWhenAttacking, 4m, "charge"),
                new StatModifier(Stat.Attack, ModifierKind.Multiply, 1.5m, "boost"),
                new StatModifier(Stat.Attack, ModifierKind.Add, 3m, "plus"),
                new StatModifier(Stat.Defense, ModifierKind.Add, 100m, "other stat"),
            };

            var attacking = StatCalculator.Compute(Stat.Attack, 10, 2, modifiers, true);
            var standing = StatCalculator.Compute(Stat.Attack, 10, 2, modifiers, false);
            var negative = StatCalculator.Compute(Stat.Defense, 5, 0, new[] { new StatModifier(Stat.Defense, ModifierKind.Add, -9m, "x") }, false);

            // 10 base, +2 level bonus = 12, +3 = 15, ×1.5 = 22.5, then +4 only when attacking =
            // 26.5, shown as 27. The defense modifier is ignored.
            Assert.Equal(27, attacking.Final);
            Assert.Equal(new[] { 10m, 12m, 15m, 22.5m, 26.5m }, System.Linq.Enumerable.Select(attacking.Lines, l => l.Running));
            // Without the attacking bonus, 22.5 is shown as 23.
            Assert.Equal(23, standing.Final);
            Assert.Equal(0, negative.Final);
            // 5 − 9 = −4 is raised to 0, and the clamp is logged as its own line with the
            // calc.min_zero label.
            Assert.Equal("calc.min_zero", negative.Lines[2].Label.Key);
        }
    }
}
