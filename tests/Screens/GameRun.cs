using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Nanobot.Core;
using Nanobot.Tests.Resources;
using Nanobot.UI;
using UnityEngine.StandIn;
using Xunit;

namespace Nanobot.Tests.Screens
{
    /// <summary>The game as a person plays it: started through the stand-in player on a fresh data
    /// folder with the shipped resources, worked by clicks and typed lines.</summary>
    internal sealed class GameRun : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "nanobot-test-" + Guid.NewGuid().ToString("N"));
        public Player Player { get; private set; }

        public GameRun() => Restart();

        /// <summary>Quits the running player, as a person would, and starts it again; killed leaves it
        /// without quitting, as a crash does.</summary>
        public void Restart(bool killed = false)
        {
            if (!killed && Player != null && !Player.Quit) Do("quit");
            Player = new Player(Data, LanguageFileTests.ResourcesFolder());
            Player.Start(typeof(GameBootstrap).Assembly);
        }

        /// <summary>The text a key gives in the language on screen, as show prints it.</summary>
        public static string T(string key, params object[] args) => Loc.T(key, args).Replace('\n', ' ');

        public List<string> Screen => Player.Show();

        public bool Shows(string text) => Screen.Any(line => line.Contains(text));

        /// <summary>The number of the first object whose line matches the pattern.</summary>
        public string Number(string pattern)
        {
            foreach (var line in Screen)
            {
                var m = Regex.Match(line, @"^\[(\d+)\] (.*)$");
                if (m.Success && Regex.IsMatch(m.Groups[2].Value, pattern)) return m.Groups[1].Value;
            }
            throw new Xunit.Sdk.XunitException("Nothing on the screen matches " + pattern + ":\n" + string.Join("\n", Screen));
        }

        public void Click(string pattern) => Do("click " + Number(pattern));
        public void ClickText(string text) => Click("^" + Regex.Escape(text) + "$");
        public void Hover(string pattern) => Do("hover " + Number(pattern));
        public void Type(string line) => Do("type " + line);

        public void Do(string command)
        {
            string output = Player.Do(command);
            Assert.True(output.Length == 0, output);
        }

        /// <summary>Settings: the deck shows card faces, so its cards can be told apart.</summary>
        public void ShowFaces()
        {
            ClickText(T("ui.menu.settings"));
            ClickText(T("ui.settings.cards_face"));
            ClickText(T("ui.settings.close"));
        }

        /// <summary>Picks a card of the deck by name, then the first free slot of the row it names.</summary>
        public void Place(string card, string rowKey)
        {
            Click(Regex.Escape(card));
            ClickText(T(rowKey));
        }

        /// <summary>The profile as the game saved it.</summary>
        public PlayerProfile SavedProfile() => ProfileStore.Load(CardLoader.Load());

        public void Dispose()
        {
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
        }
    }
}
