namespace Nanobot.Core
{
    /// <summary>
    /// Съобщение за играча - ключ към Loc плюс аргументи.
    /// Msg.Raw е за готов текст от данни, който не се превежда.
    /// </summary>
    public sealed class Msg
    {
        public string Key { get; }
        public object[] Args { get; }

        public Msg(string key, params object[] args)
        {
            Key = key;
            // A null argument array becomes empty, so Args.Length is always safe to read.
            Args = args ?? new object[0];
        }

        /// <summary>Готов текст от данни - без ключ.</summary>
        public static Msg Raw(string text) => new Msg("", text);

        /// <summary>
        /// Translates with whatever language is loaded when the method is called.
        /// </summary>
        public override string ToString() => Loc.Format(this);
    }
}
