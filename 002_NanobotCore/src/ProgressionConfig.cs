using System;
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    /// <summary>
    /// Game progression settings, set from the server config
    /// (ProgressionData). Formulas:
    ///   - XP for the next level: linear down to `linearUntil`, then growth.
    ///   - XP reward: base × tier multiplier (ratio = base_attack / bot_strength).
    ///   - Fusion: ×2 up to `fuseDoubleUntil`, +`fuseAdd` after.
    ///   - Economy: +`euroWin` for a win, `euroLoss` for a defeat.
    /// </summary>
    public sealed class ProgressionConfig
    {
        private readonly Dictionary<int, int> _xpCache = new Dictionary<int, int>();
        private int _linearUntil;
        private int _linearA;
        private int _linearB;
        private double _growth;

        public int XpBase { get; private set; }
        public IReadOnlyList<TierData> Tiers { get; private set; }
        /// <summary>
        /// Fusion example with the defaults: level 10 doubles to 20, and level 11 gets +10 to 21.
        /// </summary>
        public int FuseDoubleUntil { get; private set; }
        public int FuseAdd { get; private set; }
        public int FuseCopies { get; private set; }
        public int EuroWin { get; private set; }
        public int EuroLoss { get; private set; }
        public int RewardCards { get; private set; }

        /// <summary>The same data the server ships; single source for the fallback.</summary>
        public static ProgressionData DefaultData() => new ProgressionData
        {
            xpBase = 10,
            tiers = new[]
            {
                new TierData { maxRatio = 0.75f, win = 0.5f, lose = 0.1f },
                new TierData { maxRatio = 0.95f, win = 0.8f, lose = 0.2f },
                new TierData { maxRatio = 1.05f, win = 1.0f, lose = 0.3f },
                new TierData { maxRatio = 1.50f, win = 1.5f, lose = 0.5f },
                new TierData { maxRatio = 1000000f, win = 2.5f, lose = 0.8f },
            },
            linearUntil = 20,
            linearA = 40,
            linearB = -20,
            growthPercent = 13.5f,
            fuseDoubleUntil = 10,
            fuseAdd = 10,
            fuseCopies = 3,
            euroWin = 1,
            euroLoss = 0,
            rewardCards = 3,
            resetCostPerLevel = 10,
        };

        /// <summary>Built-in settings — the test scenarios and the fallback when the
        /// server config cannot be fetched.</summary>
        public static ProgressionConfig Default() => FromData(DefaultData());

        /// <summary>Settings built from the server config; unset fields keep the defaults.</summary>
        public static ProgressionConfig FromData(ProgressionData data)
        {
            var defaults = DefaultData();
            var c = new ProgressionConfig
            {
                XpBase = data.xpBase > 0 ? data.xpBase : defaults.xpBase,
            };
            // An empty or missing tier list falls back to the defaults, so Multiplier always has
            // at least one tier to read.
            var tiers = data.tiers != null && data.tiers.Length > 0 ? data.tiers : defaults.tiers;
            // Sorted ascending by maxRatio because Multiplier returns the first tier whose bound
            // exceeds the ratio.
            c.Tiers = tiers.OrderBy(t => t.maxRatio).ToList();
            c._linearUntil = data.linearUntil > 0 ? data.linearUntil : defaults.linearUntil;
            c._linearA = data.linearA > 0 ? data.linearA : defaults.linearA;
            // Taken as is, because zero and negative offsets are valid (the default is -20).
            c._linearB = data.linearB;
            c._growth = (data.growthPercent > 0 ? data.growthPercent : defaults.growthPercent) / 100.0;
            c.FuseDoubleUntil = data.fuseDoubleUntil > 0 ? data.fuseDoubleUntil : defaults.fuseDoubleUntil;
            c.FuseAdd = data.fuseAdd > 0 ? data.fuseAdd : defaults.fuseAdd;
            // Fusing needs at least two copies; any lower value keeps the default.
            c.FuseCopies = data.fuseCopies >= 2 ? data.fuseCopies : defaults.fuseCopies;
            // Rewards clamp at zero instead of falling back, so a zero payout from the server is
            // kept.
            c.EuroWin = Math.Max(0, data.euroWin);
            c.EuroLoss = Math.Max(0, data.euroLoss);
            c.RewardCards = data.rewardCards >= 0 ? data.rewardCards : defaults.rewardCards;
            return c;
        }

        /// <summary>How many XP are needed to level up FROM that level.</summary>
        public int XpForNext(int level)
        {
            // Levels below 1 are priced as level 1.
            if (level < 1) level = 1;
            // The cache matters for the recursive branch: the first call for a high level recurses
            // down to linearUntil and stores every level on the way.
            if (_xpCache.TryGetValue(level, out int cached)) return cached;

            int xp;
            if (level <= _linearUntil)
                xp = _linearA * level + _linearB;
            else
                xp = (int)Math.Round(XpForNext(level - 1) * (1.0 + _growth));
            _xpCache[level] = xp;
            return xp;
        }

        /// <summary>The level after fusing cards at the given lowest level.</summary>
        public int FuseResultLevel(int lowestLevel)
            => lowestLevel > FuseDoubleUntil ? lowestLevel + FuseAdd : lowestLevel * 2;

        /// <summary>Multiplier by attack ratio (base attack / opponent point total).</summary>
        public double Multiplier(double ratio, bool win)
        {
            // The comparison is strict, so a ratio of exactly 0.75 lands in the next tier. With
            // the default tiers and XpBase 10, ratio 1.0 on a win gives 10 × 1.0 = 10 XP, and
            // ratio 0.5 on a defeat gives 10 × 0.1 = 1.
            foreach (var tier in Tiers)
                if (ratio < tier.maxRatio)
                    return win ? tier.win : tier.lose;
            // Ratios at or past every bound use the last (highest) tier.
            var last = Tiers[Tiers.Count - 1];
            return win ? last.win : last.lose;
        }

        /// <summary>XP for the fight = base × tier multiplier (win or defeat).</summary>
        public int XpReward(double ratio, bool win)
            => (int)Math.Round(XpBase * Multiplier(ratio, win));
    }
}
