/*
 * Plain data containers for progression settings read from a JSON file. They are public lowercase
 * fields marked Serializable so a field-based serializer can fill them, and they hold no logic of
 * their own.
 */
using System;

namespace Nanobot.Core
{
    [Serializable]
    public class TierData
    {
        public float maxRatio;
        public float win;
        public float lose;
    }

    /// <summary>
    /// Данните за прогреса от JSON файла.
    /// </summary>
    [Serializable]
    public class ProgressionData
    {
        public int xpBase;
        public TierData[] tiers;
        public int linearUntil;
        public int linearA;
        public int linearB;
        public float growthPercent;

        public int fuseDoubleUntil;
        public int fuseAdd;
        public int fuseCopies;
        public int euroWin;
        public int euroLoss;
        public int rewardCards;
        public int resetCostPerLevel;
    }
}
