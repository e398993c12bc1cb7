/*
 * Looks up translated text by key in two parsed tables, a primary language and a fallback, with
 * the primary checked first. Load replaces both tables with text parsed from key=value lines.
 * Messages and their arguments are turned into strings recursively: nested messages are formatted,
 * @-prefixed strings are translated as keys, and card definitions become card names. A missing key
 * yields a visible ??key?? marker instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Nanobot.Core
{
    /// <summary>
    /// Преводи по ключ: основен език плюс резервен за липсващите ключове.
    /// </summary>
    public static class Loc
    {
        /// <summary>Кодът на избрания език.</summary>
        public static string Language { get; private set; } = "";

        /// <summary>
        /// Both tables start empty, so before Load every lookup misses and T returns the ??key??
        /// marker.
        /// </summary>
        private static Dictionary<string, string> _primary = new Dictionary<string, string>();
        private static Dictionary<string, string> _fallback = new Dictionary<string, string>();

        /// <summary>Зарежда избрания език и, по желание, резервен текст.</summary>
        public static void Load(string language, string text, string fallbackText = null)
        {
            Language = language;
            _primary = Parse(text);
            // Without fallback text the fallback table is empty rather than null, so lookups need
            // no null check.
            _fallback = fallbackText == null ? new Dictionary<string, string>() : Parse(fallbackText);
        }

        /// <summary>Ключ = стойност, по един на ред. Коментарите се пропускат.</summary>
        public static Dictionary<string, string> Parse(string text)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text)) return result;
            // Splits on \n and drops a trailing \r, so both Unix and Windows line endings parse
            // the same.
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Length == 0) continue;
                // A byte-order mark at the start of a line is removed so it does not become part
                // of the first key.
                if (line[0] == '\uFEFF') line = line.Substring(1);
                string t = line.TrimStart();
                if (t.Length == 0 || t[0] == '#') continue;
                int equals = line.IndexOf('=');
                // Lines with no '=' or starting with '=' are skipped. Only the first '=' splits,
                // so values may contain '='. A later duplicate key overwrites an earlier one, and
                // the value is not trimmed.
                if (equals <= 0) continue;
                string key = line.Substring(0, equals).Trim();
                result[key] = Unescape(line.Substring(equals + 1));
            }
            return result;
        }

        /// <summary>Превръща \n в нов ред и \\ в наклонена черта.</summary>
        private static string Unescape(string value)
        {
            // Values without a backslash are returned unchanged.
            if (value.IndexOf('\\') < 0) return value;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Only \n and \\ are recognized. Any other backslash, or a trailing one, is kept
                // literally.
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[i + 1];
                    if (next == 'n') { sb.Append('\n'); i++; continue; }
                    if (next == '\\') { sb.Append('\\'); i++; continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static bool Has(string key) => _primary.ContainsKey(key) || _fallback.ContainsKey(key);

        public static string T(string key, params object[] args)
        {
            string pattern;
            if (!_primary.TryGetValue(key, out pattern) && !_fallback.TryGetValue(key, out pattern))
                return "??" + key + "??";
            if (args == null || args.Length == 0) return pattern;
            var values = new object[args.Length];
            // Arguments are resolved to strings first, so nested messages, @keys and card
            // definitions appear as text.
            for (int i = 0; i < args.Length; i++) values[i] = Resolve(args[i]);
            try
            {
                // The invariant culture keeps number formatting the same in every language. A
                // pattern whose placeholders don't match the arguments is returned unformatted
                // instead of throwing.
                return string.Format(CultureInfo.InvariantCulture, pattern, values);
            }
            catch (FormatException)
            {
                return pattern;
            }
        }

        public static string Format(Msg message)
        {
            if (message == null) return "";
            // An empty key marks Msg.Raw, whose first argument is the ready text.
            if (message.Key.Length == 0)
                return message.Args.Length == 0 ? "" : Resolve(message.Args[0]);
            return T(message.Key, message.Args);
        }

        public static string Resolve(object arg)
        {
            switch (arg)
            {
                case null:
                    return "";
                case string s:
                    // A string of at least two characters starting with @ is a key to translate; a
                    // lone @ stays literal.
                    return s.Length > 1 && s[0] == '@' ? T(s.Substring(1)) : s;
                case Msg m:
                    return Format(m);
                case CardDefinition def:
                    return CardName(def);
                case CardInstance inst:
                    return CardName(inst.Definition);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return arg.ToString();
            }
        }

        public static string CardName(CardDefinition definition)
        {
            // The name comes from a translation key built from the card id, then from the
            // definition's Name, then from the id itself.
            string key = "card." + definition.Id + ".name";
            if (Has(key)) return T(key);
            return !string.IsNullOrEmpty(definition.Name) ? definition.Name : definition.Id;
        }

        public static string CardSkill(CardDefinition definition)
        {
            string key = "card." + definition.Id + ".skill";
            return Has(key) ? T(key) : definition.Skill ?? "";
        }
    }
}
