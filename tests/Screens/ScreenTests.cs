/*
 * Drives the game end to end through GameRun, which starts it on a new temporary data folder and
 * deletes that folder when the using block ends. Each test clicks, hovers, presses keys or types
 * chat lines, then checks the printed screen against texts built with T from the current language.
 * Some tests read the saved profile or the raw profile files. Others restart the game on the same
 * folder to check what survives.
 */
using System.IO;
using System.Linq;
using System.Text;
using Nanobot.UI;
using UnityEngine;
using Xunit;
using static Nanobot.Tests.Screens.GameRun;

namespace Nanobot.Tests.Screens
{
    public class ScreenTests
    {
        [Fact]
        public void Start_builds_the_board_begins_a_duel_and_saves_an_encrypted_profile()
        {
            using var game = new GameRun();

            // The screen opens in round 1, in Preparation, on the player's turn.
            Assert.True(game.Shows(T("ui.status", 1, T("phase.preparation"), T("ui.turn.you"))));
            Assert.True(game.Shows("> " + T("log.new_game")));
            Assert.True(game.Shows(T("ui.box.deck_you", 8)));
            // No line may contain ??, the mark Loc gives a missing key.
            Assert.DoesNotContain(game.Screen, line => line.Contains("??"));
            // A profile is saved at startup, already encrypted with the NBP1 header.
            byte[] saved = File.ReadAllBytes(Path.Combine(game.Data, "profile.nbp"));
            Assert.Equal("NBP1", Encoding.ASCII.GetString(saved, 0, 4));
        }

        [Fact]
        public void A_deck_card_placed_in_its_row_stands_there_and_its_bots_are_paid()
        {
            using var game = new GameRun();
            game.ShowFaces();
            // The chat cheat adds bots so the card can be paid for.
            game.Type("/add bots 5");

            game.Place("Enforcer", "ui.row.middle");
            // Enforcer belongs in the front row, so the middle row is refused and the card stays
            // picked for the next row click.
            Assert.True(game.Shows(T("ui.msg.wrong_row")));
            game.ClickText(T("ui.row.front"));

            Assert.True(game.Shows("> " + T("log.place", "Enforcer")));
            Assert.True(game.Shows(T("ui.box.bots", 3, 0, 1)));
            // The deck count drops from 8 to 7 once the card is placed.
            Assert.True(game.Shows(T("ui.box.deck_you", 7)));
        }

        [Fact]
        public void Escape_and_a_right_click_drop_a_picked_deck_card()
        {
            using var game = new GameRun();
            game.ShowFaces();

            foreach (var drop in new[] { "key escape", "rightclick" })
            {
                // Picking a deck card must not show the pick-first message yet.
                game.Click("Corp Guard");
                Assert.False(game.Shows(T("ui.msg.pick_card_first")));
                game.Do(drop);
                game.ClickText(T("ui.row.front"));
                // After the pick is dropped, a row click finds no card and asks for one; the drop
                // method is passed as the assertion message.
                Assert.True(game.Shows(T("ui.msg.pick_card_first")), drop);
            }
        }

        [Fact]
        public void Next_hands_the_turn_to_the_AI_whose_moves_reach_the_chat_and_back()
        {
            using var game = new GameRun();

            game.ClickText(T("ui.next.end_phase"));
            // Ending the turn runs the AI turn at once, and control is back with the player in
            // round 2.
            game.ClickText(T("ui.next.end_turn"));

            Assert.True(game.Shows("> " + T("ai.place_station", T("faction.ecologists"))));
            Assert.True(game.Shows(T("ui.msg.your_turn")));
            Assert.True(game.Shows(T("ui.status", 2, T("phase.preparation"), T("ui.turn.you"))));
        }

        [Fact]
        public void In_battle_an_attacker_hits_an_enemy_card_and_the_enemy_life()
        {
            using var game = new GameRun();
            game.ShowFaces();
            game.Type("/add bots 2");
            game.Place("Corp Guard", "ui.row.front");
            game.Place("Sniper Drone", "ui.row.middle");
            game.ClickText(T("ui.next.end_phase"));
            // Each attack needs a target picked after the attacker; the arrow hint shows between
            // the two clicks.
            game.ClickText(T("ui.next.end_turn")); // the AI places its station, then opens round 2 with Thornbeast
            game.ClickText(T("ui.next.battle"));

            game.Click("Corp Guard");
            Assert.True(game.Shows(T("ui.msg.arrow_hint")));
            game.Click("Thornbeast");
            Assert.True(game.Shows("> " + T("log.result.destroyed_dmg", "Corp Guard", "Thornbeast", 50)));

            game.Click("Sniper Drone");
            game.Click(T("ui.who.ai"));
            Assert.True(game.Shows("> " + T("log.attack_life", "Sniper Drone", 250)));
            // The AI's life shows 9700 after these attacks.
            Assert.True(game.Shows(T("ui.box.life", T("ui.who.ai"), 9700)));
        }

        [Fact]
        public void In_the_end_phase_a_click_turns_a_card_to_defence()
        {
            using var game = new GameRun();
            game.ShowFaces();
            game.Type("/add bots 1");
            game.Place("Corp Guard", "ui.row.front");
            game.ClickText(T("ui.next.end_phase"));

            // The pattern picks the Corp Guard line that shows attack position.
            game.Click("Corp Guard.*" + T("pos.attack"));

            Assert.True(game.Shows("> " + T("log.pos_change", "Corp Guard", T("pos.defense_word"))));
            Assert.True(game.Shows(T("pos.defense")));
        }

        [Fact]
        public void Hovering_a_deck_card_shows_it_in_the_preview_with_its_detail()
        {
            using var game = new GameRun();
            game.ShowFaces();

            game.Hover("Enforcer");

            // The hover preview prints the card's base line and its effect text.
            Assert.True(game.Shows(T("ui.detail.base", 1, 700, 300, 2)));
            Assert.True(game.Shows("When destroyed, its destroyer loses 200 attack for two rounds."));
        }

        [Fact]
        public void The_chat_echoes_lines_runs_commands_and_clears_and_resets()
        {
            using var game = new GameRun();

            game.Type("hello there");
            Assert.True(game.Shows(T("chat.player", T("faction.corporations"), "hello there")));
            game.Type("/add euros 50");
            Assert.True(game.Shows("> " + T("cmd.euros", 50)));
            // Each chat command saves the profile at once, so the saved euros are 50 right away.
            Assert.Equal(50, game.SavedProfile().Euros);

            game.Type("/clear");
            Assert.False(game.Shows("hello there"));
            // /clear empties the chat and leaves only its own reply.
            Assert.True(game.Shows("> " + T("cmd.cleared")));

            game.Type("/reset");
            Assert.True(game.Shows("> " + T("cmd.reset")));
            // /reset sets the saved euros back to 0.
            Assert.Equal(0, game.SavedProfile().Euros);
        }

        [Fact]
        public void Win_shows_the_result_with_rewards_and_saves_the_reward_cards()
        {
            using var game = new GameRun();

            game.Type("/win");

            Assert.True(game.Shows(T("ui.over.win")));
            Assert.True(game.Shows(T("ui.result.euros", 1, 1)));
            // The first 8 collection cards are the starter deck, so the cards after them are the 3
            // rewards.
            var rewards = game.SavedProfile().Collection.Skip(8).Select(c => c.Definition.Name).ToList();
            Assert.Equal(3, rewards.Count);
            Assert.True(game.Shows(T("ui.result.cards", string.Join(", ", rewards))));
            Assert.True(game.Shows(T("ui.hint.over")));
        }

        [Fact]
        public void The_lab_upgrades_assigns_and_fuses_cards_and_escape_closes_zoom_then_lab()
        {
            using var game = new GameRun();
            game.ClickText(T("ui.menu.lab"));
            game.Click("Enforcer");
            // 100 xp is enough for the attack upgrade that takes Enforcer to level 2.
            game.Type("/add xp 100");
            game.ClickText(T("ui.lab.upgrade_attack"));
            Assert.True(game.Shows(T("ui.lab.msg_upgraded", "Enforcer", 2)));

            // Two more copies make three Sniper Drones, enough to fuse.
            game.Type("/give corp_sniper 2");
            game.Click("Sniper Drone");
            game.ClickText(T("ui.lab.fuse"));
            Assert.True(game.Shows(T("ui.lab.msg_fused", "Sniper Drone", 2, 1)));
            game.ClickText(T("ui.lab.assign_defense"));
            Assert.True(game.Shows(T("ui.lab.msg_assigned", "Sniper Drone", 0)));
            var sniper = game.SavedProfile().Collection.Single(c => c.Definition.Id == "corp_sniper");
            // After fusing and one defense pick, the saved sniper is level 2 with one defense pick
            // and nothing pending.
            Assert.Equal((2, 1, 0), (sniper.Level, sniper.DefensePicks, sniper.PendingPicks));

            // The preview's click area, just before the upgrade button, opens the zoom.
            game.Do("click " + (int.Parse(game.Number(T("ui.lab.upgrade_attack"))) - 1));
            // This relies on the preview area being numbered just before the upgrade button.
            Assert.True(game.Shows(T("ui.lab.zoom_hint")));
            game.Do("key escape");
            Assert.False(game.Shows(T("ui.lab.zoom_hint")));
            // The first escape closes only the zoom and leaves the lab open; the second closes the
            // lab.
            Assert.True(game.Shows(T("ui.lab.back")));
            game.Do("key escape");
            Assert.False(game.Shows(T("ui.lab.back")));
        }

        [Fact]
        public void Settings_keep_the_layout_and_faces_after_a_restart()
        {
            using var game = new GameRun();
            game.ClickText(T("ui.menu.settings"));
            game.ClickText(T("ui.settings.layout_columns"));
            game.ClickText(T("ui.settings.cards_face"));

            game.Restart();

            // GameOptions is read after the restart, so layout and faces come from what was saved,
            // not from memory.
            Assert.Equal(DeckLayout.Columns, GameOptions.Layout);
            Assert.True(GameOptions.DeckFaces);
            // With faces on, card names such as Enforcer show in the deck.
            Assert.True(game.Shows("Enforcer"));
        }

        [Fact]
        public void The_language_and_theme_buttons_switch_to_English_and_the_other_theme()
        {
            using var game = new GameRun();

            // The buttons show the current choice; clicking them switches the language from
            // Bulgarian to English and the theme from classic to night.
            game.Click(T("ui.menu.language", T("lang.bg")));
            game.Click(T("ui.menu.theme", T("theme.classic")));

            Assert.True(game.Shows("] New game"));
            Assert.True(game.Shows("] Theme: Night"));
            Assert.Equal("night", GameOptions.Theme);
        }

        [Fact]
        public void New_game_starts_a_fresh_duel_and_exit_ends_the_player()
        {
            using var game = new GameRun();
            game.ShowFaces();
            game.Place("Bot Station", "ui.row.back");
            Assert.True(game.Shows(T("ui.box.stations", 1, 5)));

            game.ClickText(T("ui.menu.new_game"));
            // A new game clears the placed station and its log line.
            Assert.False(game.Shows(T("ui.box.stations", 1, 5)));
            Assert.False(game.Shows(T("log.place", "Bot Station")));

            game.ClickText(T("ui.menu.exit"));
            // Exit ends the player without the quit command.
            Assert.True(game.Player.Quit);
        }

        [Fact]
        public void A_restart_with_the_same_data_folder_loads_the_same_profile()
        {
            using var game = new GameRun();
            game.Type("/add euros 42");
            game.Type("/give corp_titan");

            // A killed player never quits, yet 42 euros survive, because each command already
            // saved them.
            game.Restart(killed: true);
            Assert.True(game.Shows(T("ui.box.euros", 42)));

            game.Restart();

            Assert.True(game.Shows(T("ui.box.euros", 42)));
            Assert.Contains(game.SavedProfile().Collection, c => c.Definition.Id == "corp_titan");
        }

        [Fact]
        public void A_damaged_profile_falls_back_to_the_backup_and_an_old_plain_profile_is_migrated()
        {
            using var game = new GameRun();
            game.Type("/add euros 42");
            game.Type("/add euros 8");
            game.Do("quit");
            string main = Path.Combine(game.Data, "profile.nbp");
            byte[] bytes = File.ReadAllBytes(main);
            // After the two commands, the main file holds 50 and the backup the earlier 42. One
            // flipped bit in the main file makes the restart fall back to 42.
            bytes[bytes.Length / 2] ^= 1;
            File.WriteAllBytes(main, bytes);

            game.Restart();
            Assert.True(game.Shows(T("ui.box.euros", 42)));

            game.Type("/give corp_titan");
            // Builds an unencrypted JSON profile like an old save; every file is then deleted so
            // only this legacy file is left.
            string legacyJson = JsonUtility.ToJson(game.SavedProfile().ToData());
            game.Do("quit");
            foreach (var file in Directory.GetFiles(game.Data)) File.Delete(file);
            string legacy = Path.Combine(game.Data, "profile.json");
            File.WriteAllText(legacy, legacyJson);

            game.Restart();
            Assert.True(game.Shows(T("ui.box.euros", 42)));
            Assert.Contains(game.SavedProfile().Collection, c => c.Definition.Id == "corp_titan");
            Assert.False(File.Exists(legacy));
            // Migration renames the legacy file with .old and writes a new encrypted profile with
            // the NBP1 header.
            Assert.True(File.Exists(legacy + ".old"));
            Assert.Equal("NBP1", Encoding.ASCII.GetString(File.ReadAllBytes(main), 0, 4));
        }
    }
}
