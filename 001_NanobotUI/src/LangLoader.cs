/*
 * Reads the list of language codes and the language text files from Unity Resources, picks the
 * saved language, and hands the chosen text together with the English text, used as fallback, to
 * Loc. SavedCode checks the stored preference against ListCodes, and Use saves the code only after
 * its file loaded.
 */
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>Зарежда езиковите файлове от Resources/Lang. Английският служи за резервен текст.</summary>
    public static class LangLoader
    {
        private const string PrefKey = "nanobot.language";
        private const string DefaultCode = "bg";
        private const string FallbackCode = "en";

        /// <summary>Кодовете на езиците, по реда в списъка Lang/languages.</summary>
        public static string[] ListCodes()
        {
            var codes = new System.Collections.Generic.List<string>();
            var index = Resources.Load<TextAsset>("Lang/languages");
            if (index != null)
            {
                foreach (var raw in index.text.Split('\n'))
                {
                    var line = raw.Trim().TrimStart('\uFEFF').Trim();
                    if (line.Length > 0 && line[0] != '#') codes.Add(line);
                }
            }
            if (codes.Count == 0) codes.Add(DefaultCode);
            return codes.ToArray();
        }

        public static string SavedCode()
        {
            var code = PlayerPrefs.GetString(PrefKey, DefaultCode);
            // A saved code missing from the list falls back to the default.
            return System.Array.IndexOf(ListCodes(), code) < 0 ? DefaultCode : code;
        }

        public static void Use(string code)
        {
            // If the English file is missing, Loc gets null as the fallback text.
            var asset = Resources.Load<TextAsset>("Lang/" + code);
            var english = Resources.Load<TextAsset>("Lang/" + FallbackCode);
            if (asset == null)
            {
                Debug.LogError("Липсва езиковият файл Assets/Resources/Lang/" + code + ".txt");
                return;
            }
            Loc.Load(code, asset.text, english != null ? english.text : null);
            PlayerPrefs.SetString(PrefKey, code);
        }
    }
}
