/*
 * Represents a chat message sent to a single player, built from two players, from stored fields,
 * or by parsing a raw chat line. For real whispers the Message getter prefixes the receiver's
 * name, while Text returns the stored text alone. The parsing constructor reads time and author
 * from the line's leading tokens and takes the body after a '¦' or "§ " separator. A line starting
 * with '#' is instead turned into formatted fortress-fight lines that are not real whispers.
 */
using System;
using TorleLix.Properties;

namespace TorleLix.Common;

[Serializable]
public class WhisperMessage : GuildMessage
{

    public WhisperMessage(Player author, Player receiver, String message)
        : base(author, message)
    {
        this.Receiver = receiver.Name;
        this.isRealWhisper = true;
    }

    /// <summary>
    /// The fields are reassigned after the base constructor, which also receives them.
    /// </summary>
    public WhisperMessage(String author, String message, String guildName, String date, String time, String receiver, bool realWhisper)
        : base(author, message, guildName, date, time)
    {
        this.Date = date;
        this.Time = time;
        this.Author = author;
        this.Message = message;
        this.GuildName = guildName;
        this.Receiver = receiver;
        this.isRealWhisper = realWhisper;
    }

    public WhisperMessage(String guildChat, Guild g, Player receiver)
        : base(guildChat, g)
    {
        // 9:36:49 <player> # test
        // 10:04:47 Whisper from player- test
        try
        {
            // The first space-separated token is the time, and the part of the second token before
            // ':' is the author.
            this.Time = guildChat.Split(' ')[0];

            this.Author = guildChat.Split(' ')[1].Split(':')[0];

            this.Receiver = receiver.Name;

            var txtstring = guildChat.Split('¦');
            this.isRealWhisper = true;

            // The body is decoded from the text after the first '¦', or else after the first "§ ".
            if (txtstring.Length > 1)
            {
                this.Message = SFTools.GetSFDecString(txtstring[1]);
            }
            else if (guildChat.Contains('§'))
            {
                this.Message = SFTools.GetSFDecString(guildChat.Split(["§ "], StringSplitOptions.None)[1]);
            }
            else if (guildChat.StartsWith('#'))
            {
                // Each '/'-separated entry adds one formatted line and overwrites Time, so Time
                // ends with the last entry's. The value "f+" selects Resources.verloren, and
                // anything else selects Resources.gewonnen.
                this.isRealWhisper = false;
                this.Author = AuthorSF;
                this.Message = "";

                var w = guildChat.Split('/');
                foreach (var txt in w)
                {
                    var month = txt.Split('#');
                    this.Time = month[2].Split(' ')[0];
                    this.Message += String.Format(Resources.FortressFightChat, month[2].Split(' ')[1], month[1] == "f+" ? Resources.verloren : Resources.gewonnen, Receiver) + Environment.NewLine;
                }
                // Removes the trailing newline characters left by the loop.
                this.Message = this.Message.TrimEnd(Environment.NewLine.ToCharArray());
            }
        }
        catch (Exception e)
        {
            // Malformed lines are logged, not thrown, so the object keeps whatever fields were set
            // before the failure.
            Log.GeneralLog.writeLog("WhisperMessage couldn't be processed: " + e.Message + ", Message was: " + guildChat, LogWeight.Error, LogSource.Guild);
        }
    }

    private String m;
    public override String Message
    {
        get
        {
            if (this.isRealWhisper)
            {
                // A real whisper with a receiver reads as ">>> receiver: text".
                return this.Receiver != null ? ">>> " + this.Receiver + ": " + this.m : this.m;
            }
            return this.m;
        }
        protected set
        {
            this.m = value;
        }
    }

    /// <summary>The text without the receiver prefix that Message adds, as the database keeps it.</summary>
    internal String Text => this.m;

    public String Receiver { get; private set; }
    /// <summary>
    /// False only for the parsed fortress-fight lines or when the stored-field constructor is given
    /// false.
    /// </summary>
    public bool isRealWhisper
    {
        get;
        private set;
    }
}
