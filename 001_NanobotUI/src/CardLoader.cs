/*
 * Reads the cards TextAsset from Resources, parses it with JsonUtility into CardDataFile and
 * builds a CardLibrary; a missing asset throws FileNotFoundException.
 */
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>
    /// Зарежда cards.json от Resources.
    /// </summary>
    public static class CardLoader
    {
        public static CardLibrary Load()
        {
            var asset = Resources.Load<TextAsset>("cards");
            if (asset == null)
                throw new System.IO.FileNotFoundException("Липсва Assets/Resources/cards.json");
            var file = JsonUtility.FromJson<CardDataFile>(asset.text);
            return CardLibrary.FromData(file.cards);
        }
    }
}
