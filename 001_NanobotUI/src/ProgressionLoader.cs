/*
 * Loads progression settings from the "progression" text asset in Resources by parsing its JSON
 * into ProgressionData and converting it with ProgressionConfig.FromData; if the asset is absent,
 * it logs a warning and returns ProgressionConfig.Default().
 */
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>Зарежда progression.json от Resources; при липса ползва стойностите по подразбиране.</summary>
    public static class ProgressionLoader
    {
        public static ProgressionConfig Load()
        {
            var asset = Resources.Load<TextAsset>("progression");
            if (asset == null)
            {
                Debug.LogWarning("Липсва progression.json, ползват се стойностите по подразбиране.");
                return ProgressionConfig.Default();
            }
            return ProgressionConfig.FromData(JsonUtility.FromJson<ProgressionData>(asset.text));
        }
    }
}
