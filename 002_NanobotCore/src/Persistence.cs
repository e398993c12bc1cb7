/*
 * Saves and restores a player's currencies and card collection, and merges duplicate cards into a
 * stronger one. ProfileData and OwnedCardData are the serializable shape. PlayerProfile converts
 * to and from that shape, resolving card ids through a CardLibrary and clamping negative numbers
 * to zero. Fusion takes the selected card plus its weakest copies of the same definition and
 * computes the resulting level from the progression config. It then replaces all of them with one
 * new card whose levels are all pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    [Serializable]
    public class OwnedCardData
    {
        public string id;
        public int attackPicks;
        public int defensePicks;
        public int pendingPicks;
        public int xp;
    }

    [Serializable]
    public class ProfileData
    {
        public int euros;
        public int diamonds;
        public int revision;
        public string accountId;
        public OwnedCardData[] cards;
    }

    public sealed class PlayerProfile
    {
        public int Euros { get; set; }
        public int Diamonds { get; set; }
        public int Revision { get; set; }
        public List<CardInstance> Collection { get; } = new List<CardInstance>();

        public string AccountId { get; set; } = "";

        public static PlayerProfile NewStarter(CardLibrary library, Faction faction)
        {
            var profile = new PlayerProfile();
            profile.Collection.AddRange(DeckBuilder.Starter(library, faction));
            return profile;
        }

        public CardInstance Add(CardDefinition definition)
        {
            var instance = new CardInstance(definition);
            Collection.Add(instance);
            return instance;
        }

        /// <summary>
        /// Clears leftover modifiers on every owned card, then takes at most the first MaxDeckSize
        /// cards in collection order. The deck holds the collection's own instances rather than
        /// copies.
        /// </summary>
        public List<CardInstance> BuildDeck()
        {
            foreach (CardInstance card in Collection) card.Modifiers.Clear();
            return Collection.Take(PlayerState.MaxDeckSize).ToList();
        }

        /// <summary>
        /// Only the id and progress are saved per card, not modifiers.
        /// </summary>
        public ProfileData ToData() => new ProfileData
        {
            euros = Euros,
            diamonds = Diamonds,
            revision = Revision,
            accountId = AccountId ?? "",
            cards = Collection.Select(c => new OwnedCardData
            {
                id = c.Definition.Id,
                attackPicks = c.AttackPicks,
                defensePicks = c.DefensePicks,
                pendingPicks = c.PendingPicks,
                xp = c.Xp
            }).ToArray()
        };

        /// <summary>
        /// Negative numbers are clamped to 0 and a null account id becomes empty. Cards whose id is
        /// not in the library are skipped.
        /// </summary>
        public static PlayerProfile FromData(ProfileData data, CardLibrary library)
        {
            var profile = new PlayerProfile
            {
                Euros = Math.Max(0, data.euros),
                Diamonds = Math.Max(0, data.diamonds),
                Revision = Math.Max(0, data.revision),
                AccountId = data.accountId ?? ""
            };
            // A missing card array yields a profile with an empty collection.
            if (data.cards == null) return profile;
            foreach (OwnedCardData owned in data.cards)
            {
                if (!library.TryGet(owned.id, out CardDefinition def)) continue;
                var instance = new CardInstance(def);
                // Clamping here keeps RestoreProgress from throwing on negative saved values.
                instance.RestoreProgress(Math.Max(0, owned.attackPicks), Math.Max(0, owned.defensePicks), Math.Max(0, owned.pendingPicks), Math.Max(0, owned.xp));
                profile.Collection.Add(instance);
            }
            return profile;
        }
    }

    /// <summary>
    /// Сливане на еднакви карти в една карта с по-високо ниво.
    /// </summary>
    public static class Fusion
    {
        /// <summary>Картите за сливане: избраната плюс най-слабите ѝ копия.</summary>
        public static List<CardInstance> Donors(PlayerProfile profile, CardInstance selected, ProgressionConfig config)
        {
            // Returns an empty list when the selected card is not in this collection or its type
            // has no levels.
            var donors = new List<CardInstance>();
            if (selected == null || !profile.Collection.Contains(selected)) return donors;
            if (!LevelGrowth.HasLevels(selected.Definition.Type)) return donors;

            // Copies must share the same definition object, not just an equal id. The weakest are
            // taken by level, then by xp: with FuseCopies 3, the two lowest copies are chosen.
            List<CardInstance> others = profile.Collection
                .Where(c => !ReferenceEquals(c, selected) && ReferenceEquals(c.Definition, selected.Definition))
                .OrderBy(c => c.Level)
                .ThenBy(c => c.Xp)
                .Take(config.FuseCopies - 1)
                .ToList();
            // All or nothing: too few copies returns empty; otherwise the selected card comes
            // first, followed by FuseCopies - 1 copies.
            if (others.Count < config.FuseCopies - 1) return donors;

            donors.Add(selected);
            donors.AddRange(others);
            return donors;
        }

        /// <summary>Нивото след сливане, ограничено до максимума за вида карта.</summary>
        public static int ResultLevel(IList<CardInstance> donors, ProgressionConfig config)
        {
            // The lowest donor level drives the result, which is capped at 50, or 60 for Heroes.
            int lowest = donors.Min(d => d.Level);
            int max = LevelGrowth.MaxLevelFor(donors[0].Definition.Type);
            return Math.Min(config.FuseResultLevel(lowest), max);
        }

        public static bool CanFuse(PlayerProfile profile, CardInstance selected, ProgressionConfig config)
        {
            List<CardInstance> donors = Donors(profile, selected, config);
            // Fusion is allowed only if it raises the weakest donor's level, so donors already at
            // the cap cannot fuse.
            return donors.Count > 0 && ResultLevel(donors, config) > donors.Min(d => d.Level);
        }

        /// <summary>Слива картите и връща новата. Новите нива чакат разпределяне.</summary>
        public static CardInstance Fuse(PlayerProfile profile, CardInstance selected, ProgressionConfig config)
        {
            List<CardInstance> donors = Donors(profile, selected, config);
            if (donors.Count == 0 || !CanFuse(profile, selected, config))
                throw new InvalidOperationException("Картите не могат да се слеят.");

            int level = ResultLevel(donors, config);
            // Summed xp is capped at XpForNext(level) - 1, and that cap is never below 0.
            int xp = Math.Min(donors.Sum(d => d.Xp), Math.Max(0, config.XpForNext(level) - 1));

            // Every donor, the selected card included, leaves the collection, and a fresh instance
            // takes their place.
            foreach (CardInstance donor in donors) profile.Collection.Remove(donor);
            var fused = new CardInstance(selected.Definition);
            // Every level above 1 becomes a pending pick for the player to assign; a result level
            // of 8 gives 7 pending picks.
            fused.RestoreProgress(0, 0, level - 1, xp);
            profile.Collection.Add(fused);
            return fused;
        }
    }
}
