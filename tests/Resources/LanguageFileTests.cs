/*
 * Checks that the two shipped language files define exactly the same keys. The Resources folder is
 * found by walking up from the test build folder to the folder holding Nanobot.sln. The screen
 * tests reuse that lookup to start the game with the real resources.
 */
using System;
using System.IO;
using System.Linq;
using Nanobot.Core;
using Xunit;

namespace Nanobot.Tests.Resources
{
    public class LanguageFileTests
    {
        /// <summary>The shipped Resources folder, found from the test's build folder upwards.</summary>
        public static string ResourcesFolder()
        {
            // The search starts at the test assembly's base folder and moves one parent at a time.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Nanobot.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "001_NanobotUI", "Assets", "Resources");
        }

        [Fact]
        public void Both_languages_hold_the_same_keys()
        {
            string lang = Path.Combine(ResourcesFolder(), "Lang");
            var bg = Loc.Parse(File.ReadAllText(Path.Combine(lang, "bg.txt")));
            var en = Loc.Parse(File.ReadAllText(Path.Combine(lang, "en.txt")));

            Assert.NotEmpty(bg);
            // Keys are sorted before comparing, so only the key sets must match, not their order
            // in the files.
            Assert.Equal(en.Keys.OrderBy(k => k), bg.Keys.OrderBy(k => k));
        }
    }
}
