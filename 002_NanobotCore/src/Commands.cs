/*
 * Interprets chat lines that begin with a slash as cheat commands affecting the running match or
 * the player's profile. Tokens turns a line into lowercase words. Execute checks the CheatsEnabled
 * switch and the game-over state, then dispatches on the first word to helpers that change
 * GameState players or the PlayerProfile held in CommandContext. Bad input never throws; every
 * path returns a Msg key with arguments for display. Players are addressed as me and 1 - me.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Nanobot.Core
{
    /// <summary>Средата за изпълнение — дава на командите достъп до профила и до библиотеката.</summary>
    public sealed class CommandContext
    {
        /// <summary>
        /// Either field may be null; profile commands then answer cmd.no_profile instead of acting.
        /// </summary>
        public PlayerProfile Profile;
        public CardLibrary Library;
    }
    
    /// <summary>
    /// Команди за отработване на логиката и уменията в играта 
    /// </summary>
    public static class Commands
    {
        /// <summary>Дали командите са разрешени.</summary>
        public static bool CheatsEnabled = true;

        /// <summary>
        /// Limit on the absolute value of any add/set amount: 1000001 or -1000001 is refused with
        /// cmd.too_big.
        /// </summary>
        public const int MaxAmount = 1000000;

        /// <summary>
        /// Maps every accepted spelling, English or Bulgarian, to one canonical key, so "/add hp 5"
        /// and "/add живот 5" both reach the life case.
        /// </summary>
        static readonly Dictionary<string, string> WhatAliases = BuildAliases(new Dictionary<string, string[]>
        {
            ["bots"]      = new[] { "bots", "bot", "ботове", "бот" },
            ["life"]      = new[] { "life", "live", "hp", "health", "живот", "жизнени" },
            ["income"]    = new[] { "income", "приход", "доход" },
            ["station"]   = new[] { "station", "stations", "станция", "станции" },
            ["keepbots"]  = new[] { "keepbots", "keep", "запази" },
            ["euros"]     = new[] { "euros", "euro", "евро", "пари" },
            ["diamonds"]  = new[] { "diamonds", "diamond", "диаманти", "диамант" },
            ["xp"]        = new[] { "xp", "опит", "точки" },
        });

        static readonly HashSet<string> MeWords    = new HashSet<string> { "me", "self", "аз", "ти", "мен" };
        static readonly HashSet<string> EnemyWords = new HashSet<string> { "enemy", "opponent", "him", "противник", "враг" };

        static Dictionary<string, string> BuildAliases(Dictionary<string, string[]> source)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in source)
                foreach (var word in pair.Value)
                    result[word] = pair.Key;
            return result;
        }

        public static bool IsCommand(string text) => text != null && text.TrimStart().StartsWith("/");

        /// <summary>
        /// Command: /clear 
        /// </summary>
        public static bool IsClear(string text) => IsCommand(text) && Tokens(text)[0] == "clear";
        
        /// <summary>
        /// Command: /reset 
        /// </summary>
        public static bool IsReset(string text) => IsCommand(text) && Tokens(text)[0] == "reset";

        /// <summary>Изпълнява командата от името на играч “me”.</summary>
        public static Msg Execute(GameState game, int me, string line, CommandContext context = null)
        {
            // Tokens always returns at least one element, so t[0] is safe even for a bare "/".
            var t = Tokens(line);
            string verb = t[0];

            // The switch is checked first, so with cheats off even help and clear only report that
            // commands are disabled.
            if (!CheatsEnabled) return new Msg("cmd.disabled");
            if (verb == "help") return new Msg("cmd.help");
            if (verb == "clear") return new Msg("cmd.cleared");
            // After the match ends only add, set and give get past this check, and AddOrSet later
            // refuses match fields, so only euros, xp, diamonds and give still act.
            if (game.GameOver && verb != "add" && verb != "set" && verb != "give")
                return new Msg("cmd.game_over");

            switch (verb)
            {
                case "add":    return AddOrSet(game, me, t, add: true,  context);
                case "set":    return AddOrSet(game, me, t, add: false, context);
                case "give":   return Give(t, context);
                case "revive": return Revive(game, me, t);
                // win and lose both go through End: win zeroes the opponent's life, lose zeroes
                // the caller's.
                case "win":    return End(game, 1 - me);
                case "lose":   return End(game, me);
                default:       return new Msg("cmd.unknown", "/" + verb);
            }
        }

        static List<string> Tokens(string line)
        {
            // Example: "  /Add  Bots 5 " becomes ["add", "bots", "5"]. One leading slash is
            // dropped and runs of spaces or tabs collapse.
            string text = line.Trim();
            if (text.StartsWith("/")) text = text.Substring(1);
            var t = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.ToLowerInvariant()).ToList();
            if (t.Count == 0) t.Add("");
            return t;
        }

        static Msg AddOrSet(GameState game, int me, List<string> tokens, bool add, CommandContext context)
        {
            string usage = add ? "cmd.usage.add" : "cmd.usage.set";
            if (tokens.Count < 2) return new Msg(usage);

            if (!WhatAliases.TryGetValue(tokens[1], out string what)) return new Msg("cmd.bad_what", tokens[1]);

            // Profile quantities are handled before the game-over check, so they still work once
            // the match has ended.
            if (what == "euros" || what == "xp" || what == "diamonds") return ProfileChange(what, add, tokens, context);

            if (game.GameOver) return new Msg("cmd.game_over");

            // Only station takes no number, so its optional target word sits at index 2 instead of
            // 3.
            bool amountFirst = what != "station";
            int amount = 0;
            int playerIndex = 2;
            if (amountFirst)
            {
                if (tokens.Count < 3) return new Msg(usage);
                if (!int.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
                    return new Msg("cmd.bad_number", tokens[2]);
                // Widening to long before Math.Abs avoids the OverflowException that Math.Abs
                // throws for int.MinValue.
                if (Math.Abs((long)amount) > MaxAmount) return new Msg("cmd.too_big", MaxAmount);
                playerIndex = 3;
            }

            // Example: "/add bots 5 enemy" reads amount 5, finds "enemy" at index 3 and targets
            // player 1 - me; with no fourth word it targets me.
            if (!ParseTarget(tokens, playerIndex, me, out int targetPlayer))
                return new Msg("cmd.bad_target", tokens[playerIndex]);

            var target = game.Players[targetPlayer];
            string whatKey = "@cmd.what." + what;

            switch (what)
            {
                case "bots":
                    // Bots are clamped at zero, while life and income below may go negative.
                    target.Bots = Math.Max(0, add ? target.Bots + amount : amount);
                    return Done(add, target, whatKey, amount, target.Bots);
                case "life":
                    target.Life = add ? target.Life + amount : amount;
                    // Rechecking right after the change lets "/set life 0" end the match at once.
                    game.RecheckGameOver();
                    return Done(add, target, whatKey, amount, target.Life);
                case "income":
                    target.BonusBotsPerTurn = add ? target.BonusBotsPerTurn + amount : amount;
                    return Done(add, target, whatKey, amount, target.BonusBotsPerTurn);
                case "keepbots":
                    // Само „set“: ненулева стойност включва запазването на неизползваните ботове
                    if (!add)
                    {
                        target.KeepUnusedBots = amount != 0;
                        return Done(false, target, whatKey, amount, amount != 0 ? 1 : 0);
                    }
                    return new Msg("cmd.set_only", whatKey);
                // Only station can reach default, since the profile keys returned earlier and the
                // other keys have their own cases.
                default:
                    if (!add) return new Msg("cmd.add_only", whatKey);
                    target.StationPlacedThisTurn = false;     // да може да сложим още една, без да чака ход
                    return new Msg("cmd.station", target.Name);
            }
        }

        static Msg ProfileChange(string what, bool add, List<string> tokens, CommandContext context)
        {
            if (context == null || context.Profile == null) return new Msg("cmd.no_profile");

            string usage = add ? "cmd.usage.add" : "cmd.usage.set";
            if (tokens.Count < 3) return new Msg(usage);
            if (!int.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount))
                return new Msg("cmd.bad_number", tokens[2]);
            if (Math.Abs((long)amount) > MaxAmount) return new Msg("cmd.too_big", MaxAmount);

            var profile = context.Profile;
            if (what == "euros")
            {
                // Euros and diamonds never drop below zero: with 30 euros, "/add euros -50" leaves
                // 0.
                profile.Euros = Math.Max(0, add ? profile.Euros + amount : amount);
                return new Msg("cmd.euros", profile.Euros);
            }
            if (what == "diamonds")
            {
                profile.Diamonds = Math.Max(0, add ? profile.Diamonds + amount : amount);
                return new Msg("cmd.diamonds", profile.Diamonds);
            }

            int changed = 0;
            // xp takes no target player. It changes every collection card whose type has levels,
            // and the reply reports how many cards changed.
            foreach (var card in profile.Collection.Where(c => LevelGrowth.HasLevels(c.Definition.Type)))
            {
                card.Xp = Math.Max(0, add ? card.Xp + amount : amount);
                changed++;
            }
            return new Msg("cmd.xp", (add ? "+" : "=") + amount, changed);
        }

        static Msg Give(List<string> tokens, CommandContext context)
        {
            if (context == null || context.Profile == null || context.Library == null)
                return new Msg("cmd.no_profile");
            if (tokens.Count < 2) return new Msg("cmd.usage.give");

            // last token may be an optional trailing copy count
            int count = 1;
            // count2 is the token count without a trailing number; it limits which words are
            // joined into the query.
            int count2 = tokens.Count;
            // More than two tokens are required, so in "/give 3" the 3 is the card query, not a
            // count.
            if (tokens.Count > 2
                && int.TryParse(tokens[tokens.Count - 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int given))
            {
                count = given;
                count2 = tokens.Count - 1;
            }
            // Counts outside 1..99, including zero and negatives, are refused before any card is
            // added.
            if (count < 1 || count > 99) return new Msg("cmd.bad_number", count);

            // Example: "/give nano bot 3" yields count 3 and query "nano_bot"; the words are
            // joined with underscores, the form the name search below compares against.
            string query = string.Join("_", tokens.Skip(1).Take(count2 - 1));
            // An exact, case-insensitive id match wins. Only when none exists does a substring
            // search run over ids and over localized names, lowercased with spaces turned into
            // underscores. The first hit in library order is the card given.
            var matches = context.Library.All.Where(d => d.Id.Equals(query, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
                matches = context.Library.All
                    .Where(d => d.Id.Contains(query) || Loc.CardName(d).ToLowerInvariant().Replace(' ', '_').Contains(query))
                    .ToList();
            if (matches.Count == 0) return new Msg("cmd.no_card", query);

            var definition = matches[0];
            for (int i = 0; i < count; i++) context.Profile.Add(definition);
            return new Msg("cmd.given", definition, count);
        }
        
        static Msg Done(bool add, PlayerState player, string whatKey, int amount, int total)
        {
            // Add replies show the signed change and the new total, such as +5 or -3; set replies
            // show only the total.
            if (!add) return new Msg("cmd.set", player.Name, whatKey, total);
            return new Msg("cmd.added", player.Name, whatKey, (amount >= 0 ? "+" : "") + amount, total);
        }
        static Msg Revive(GameState game, int me, List<string> tokens)
        {
            if (!ParseTarget(tokens, 1, me, out int targetPlayer))
                return new Msg("cmd.bad_target", tokens[1]);

            var target = game.Players[targetPlayer];
            // The reply reports how many cards the graveyard held before it was emptied.
            int count = target.Graveyard.Count;
            target.Graveyard.Clear();
            return new Msg("cmd.revived", target.Name, count);
        }

        /// <summary>Приключва мача, като сваля живота на губещия на нула.</summary>
        static Msg End(GameState game, int loser)
        {
            // Zeroing life and calling RecheckGameOver leaves the choice of winner to the normal
            // game-over logic.
            game.Players[loser].Life = 0;
            game.RecheckGameOver();
            return new Msg("cmd.ended", game.Players[loser].Name);
        }

        /// <summary>
        /// Returns true with player = me when the word is absent or a me-word, and with 1 - me for
        /// an enemy word. Returns false for anything else.
        /// </summary>
        static bool ParseTarget(List<string> tokens, int index, int me, out int player)
        {
            player = me;
            if (tokens.Count <= index) return true;
            string word = tokens[index];
            if (MeWords.Contains(word)) return true;
            if (EnemyWords.Contains(word)) { player = 1 - me; return true; }
            return false;
        }
    }
}
