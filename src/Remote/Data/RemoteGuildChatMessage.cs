using TorleLix.Common;

namespace TorleLix.Remote.Data
{
    /// <summary>
    /// A guild chat message as the game sends it. Public and whispers in one log, IsWhisper tells them apart.
    /// </summary>
    public class RemoteGuildChatMessage : RemoteBaseClass
    {
        [DataMember(true)]
        public string Date { get; set; } = "";
        [DataMember(true)]
        public string Time { get; set; } = "";
        [DataMember(true)]
        public string Author { get; set; } = "";
        [DataMember(true)]
        public string Text { get; set; } = "";

        public RemoteGuildChatMessage() : base("RemoteGuildChatMessage")
        {
        }

        public RemoteGuildChatMessage(GuildMessage message) : base("RemoteGuildChatMessage")
        {
            // The game's placeholders "--.--.----" and "--:--" become empty strings, as does null.
            // A client then sees either a real value or "".
            Date = message.Date is null or "--.--.----" ? "" : message.Date;
            Time = message.Time is null or "--:--" ? "" : message.Time;
            // Null author or text become "", which keeps the non-null defaults of these
            // properties.
            Author = message.Author ?? "";
            Text = message.Message ?? "";
            // Decided by the runtime type, so subclasses of WhisperMessage count as whispers too.
            IsWhisper = message is WhisperMessage;
        }

        [DataMember(true)]
        public bool IsWhisper { get; set; }
    }
}
