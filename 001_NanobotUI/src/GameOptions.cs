/*
 * Keeps the deck layout, the face toggle and the theme name in PlayerPrefs under fixed keys. Each
 * getter reads the stored value on every access, each setter writes it at once, and Save flushes
 * pending writes.
 */
using UnityEngine;

namespace Nanobot.UI
{
    // The handful of choices that survive between runs and sessions, kept where the player leaves them.
    public static class GameOptions
    {
        private const string LayoutKey = "nanobot.deck_layout";
        private const string FacesKey = "nanobot.deck_faces";
        private const string ThemeKey = "nanobot.theme";

        public static DeckLayout Layout
        {
            get
            {
                var v = PlayerPrefs.GetInt(LayoutKey, (int)DeckLayout.Rows);
                // Stored integers outside 0 to 2 read back as Rows.
                return v >= 0 && v <= 2 ? (DeckLayout)v : DeckLayout.Rows;
            }
            set => PlayerPrefs.SetInt(LayoutKey, (int)value);
        }

        /// <summary>
        /// Any stored value other than 1 reads as false.
        /// </summary>
        public static bool DeckFaces { get => PlayerPrefs.GetInt(FacesKey, 0) == 1; set => PlayerPrefs.SetInt(FacesKey, value ? 1 : 0); }
        /// <summary>
        /// Null is stored as an empty string, which is also what an unset key returns.
        /// </summary>
        public static string Theme { get => PlayerPrefs.GetString(ThemeKey, ""); set => PlayerPrefs.SetString(ThemeKey, value ?? ""); }

        public static void Save() => PlayerPrefs.Save();
    }
}
