/*
 * Drives the cheat commands through Commands.Execute as player 0 of a duel in which both sides
 * start with no bots. The profile holds corp_small and bot_station, and each test checks the
 * reply's message key and arguments together with the changes made to the players and the profile.
 * CheatsEnabled is a static switch that the constructor turns on. The test that turns it off puts
 * it back in a finally block, so tests that follow are not refused.
 */
using System.Linq;
using Nanobot.Core;
using Xunit;
using static Nanobot.Tests.Core.TestCards;

namespace Nanobot.Tests.Core
{
    public class CommandsTests
    {
        readonly CardLibrary _library = Library();
        readonly GameState _game;
        readonly CommandContext _context;

        public CommandsTests()
        {
            // Static, so it is set again for each test; xUnit builds a new instance, and with it a
            // fresh game and context, for every test.
            Commands.CheatsEnabled = true;
            _game = Duel(_library, new[] { "corp_small", "corp_big" }, new[] { "eco_small" }, bots: 0);
            _context = new CommandContext { Profile = new PlayerProfile(), Library = _library };
            _context.Profile.Add(_library.Get("corp_small"));
            _context.Profile.Add(_library.Get("bot_station"));
        }

        /// <summary>
        /// The caller is always player 0; a last word of enemy aims a command at player 1, as the
        /// add and set test shows.
        /// </summary>
        Msg Run(string line, CommandContext context = null) => Commands.Execute(_game, 0, line, context ?? _context);

        [Fact]
        public void Add_and_set_change_the_named_player()
        {
            Assert.Equal("cmd.added", Run("/add bots 5").Key);
            Assert.Equal(5, _game.Players[0].Bots);
            // Upper case and the word bot are both accepted. The expected 0 after adding -9 shows
            // that bots stop at zero rather than going negative.
            Run("/ADD bot -9 enemy");
            Assert.Equal(0, _game.Players[1].Bots);
            Assert.Equal("cmd.set", Run("/set life 700 enemy").Key);
            Assert.Equal(700, _game.Players[1].Life);
            Run("/add income 2");
            Assert.Equal(2, _game.Players[0].BotIncome);
            Run("/set keepbots 0");
            Assert.False(_game.Players[0].KeepUnusedBots);
            // keepbots is a yes-or-no value that only /set takes; station can only be added, so
            // /set station is refused.
            Assert.Equal("cmd.set_only", Run("/add keepbots 1").Key);
            Assert.Equal("cmd.add_only", Run("/set station").Key);
        }

        [Fact]
        public void Profile_values_change_the_profile_even_after_the_game_is_over()
        {
            // The duel is ended first to show that profile values still change after game over,
            // unlike /revive.
            Run("/win");
            Assert.Equal("cmd.euros", Run("/add euros 50").Key);
            // With 50 euros, adding -80 is expected to leave 0, not -30.
            Run("/add euros -80");
            Assert.Equal(0, _context.Profile.Euros);
            Run("/set diamonds 7");
            Assert.Equal(7, _context.Profile.Diamonds);
            // The reply's second argument is expected to be 1, and only the first collected card
            // gains the 30 xp.
            var xp = Run("/add xp 30");
            Assert.Equal(1, xp.Args[1]);
            Assert.Equal(30, _context.Profile.Collection[0].Xp);
            Assert.Equal(0, _context.Profile.Collection[1].Xp);
        }

        [Fact]
        public void Give_adds_copies_found_by_id_or_part_of_it()
        {
            var given = Run("/give corp_big 2");

            Assert.Equal("cmd.given", given.Key);
            Assert.Equal(2, _context.Profile.Collection.Count(c => c.Definition.Id == "corp_big"));
            // gun is no full id; it is expected to match corp_gun by part of its id.
            Run("/give gun");
            Assert.Contains(_context.Profile.Collection, c => c.Definition.Id == "corp_gun");
            Assert.Equal("cmd.no_card", Run("/give dragon").Key);
            // A count of 100 is refused as a bad number, not as too big.
            Assert.Equal("cmd.bad_number", Run("/give corp_big 100").Key);
        }

        [Fact]
        public void Revive_empties_the_graveyard_and_win_or_lose_end_the_duel()
        {
            _game.Players[0].Bots = 2;
            var big = Place(_game, 0, "corp_big", 0);
            _game.RemoveByEffect(_game.Players[0], big);

            var revived = Run("/revive");
            Assert.Equal("cmd.revived", revived.Key);
            Assert.Equal(1, revived.Args[1]);
            Assert.Empty(_game.Players[0].Graveyard);

            Assert.Equal("cmd.ended", Run("/lose").Key);
            Assert.True(_game.GameOver);
            Assert.Equal(1, _game.WinnerIndex);
            Assert.Equal("cmd.game_over", Run("/revive").Key);
        }

        [Fact]
        public void Win_makes_the_caller_the_winner_and_help_answers()
        {
            Assert.Equal("cmd.help", Run("/help").Key);
            Run("/win");
            Assert.Equal(0, _game.WinnerIndex);
        }

        [Fact]
        public void Bad_lines_are_refused_with_their_reason()
        {
            Assert.Equal("cmd.unknown", Run("/dance").Key);
            Assert.Equal("cmd.bad_what", Run("/add gold 5").Key);
            Assert.Equal("cmd.bad_number", Run("/add bots many").Key);
            // One above 1000000 gives too_big, while a word that is not a number gives bad_number.
            Assert.Equal("cmd.too_big", Run("/add bots 1000001").Key);
            Assert.Equal("cmd.bad_target", Run("/add bots 5 bob").Key);
            Assert.Equal("cmd.usage.add", Run("/add").Key);
            // Without a context there is no profile, so profile values such as euros are refused.
            Assert.Equal("cmd.no_profile", Commands.Execute(_game, 0, "/add euros 5").Key);
            Assert.Equal("cmd.no_profile", Run("/give corp_big", new CommandContext()).Key);
            // None of the refused lines above changed the bots.
            Assert.Equal(0, _game.Players[0].Bots);

            Commands.CheatsEnabled = false;
            try { Assert.Equal("cmd.disabled", Run("/help").Key); }
            finally { Commands.CheatsEnabled = true; }
        }

        [Fact]
        public void Clear_and_reset_are_recognised_but_plain_text_is_no_command()
        {
            // Leading spaces and upper case still count as the clear command.
            Assert.True(Commands.IsClear("  /Clear"));
            Assert.True(Commands.IsReset("/reset"));
            Assert.False(Commands.IsCommand("hello /add"));
        }
    }
}
