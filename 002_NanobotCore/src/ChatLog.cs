namespace Nanobot.Core
{
    public enum ChatKind { System, Spectator, Player }

    /// <summary>Един ред в разговора — съобщения и съветът на мача. Текстът се превежда едва при показване,
    /// а не при записването: така, ако играчът смени езика в настройките
    /// по средата на мача, старите редове пак се показват на избрания
    /// език, без да е нужно да се помни какво е писано на кой.</summary>
    public sealed class ChatEntry
    {
        public ChatKind Kind { get; }
        public int Player { get; }
        public Msg Message { get; }
        public string Text { get; }

        /// <summary>
        /// System lines carry a Message, a null Text and player -1. Player lines carry Text and a
        /// null Message.
        /// </summary>
        public ChatEntry(ChatKind kind, int player, Msg message, string text)
            => (Kind, Player, Message, Text) = (kind, player, message, text);
    }

    /// <summary>Дневникът на мача. Чист, без да знае какво е „Unity“, та може да се ползва и от теста.</summary>
    public sealed class ChatLog
    {
        public const int MaxEntries = 500;

        public System.Collections.Generic.IReadOnlyList<ChatEntry> Entries => _entries;
        /// <summary>
        /// Rises on every add and clear, so a view can redraw when it changes. Count alone stays at
        /// 500 once the log is full.
        /// </summary>
        public int Version { get; private set; }

        public void AddSystem(Msg message) => Add(new ChatEntry(ChatKind.System, -1, message, null));

        public void AddPlayer(int player, string text)
            => Add(new ChatEntry((ChatKind.Player), player, null, text));

        public void Clear()
        {
            _entries.Clear();
            Version++;
        }

        void Add(ChatEntry entry)
        {
            _entries.Add(entry);
            // Past MaxEntries the oldest line is dropped, so the list never holds more than 500.
            if (_entries.Count > MaxEntries) _entries.RemoveAt(0);
            Version++;
        }
        
        readonly System.Collections.Generic.List<ChatEntry> _entries
            = new System.Collections.Generic.List<ChatEntry>();
    }
}
