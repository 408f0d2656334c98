/*
 * A game mail tied to an account's mailbox. The constructor maps the raw mail type to a
 * MessageType and, for fight and guild mails, replaces the subject and wraps the message in
 * resource texts. load fetches the body on demand, replaying the fight for fight mails and reading
 * the stored text for the rest. reply and delete work through the mailbox, and changes to IsRead
 * raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorleLix.Common
{
    public sealed class Mail : GameElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised before the server delete, so handlers run even when that delete then fails.
        /// </summary>
        public event EventHandler<GenericEventArgs<Mail>> OnDeletedMessage;

        private string message;
        private bool isRead;

        public Mail(
            Account account,
            Player sender,
            DateTime date,
            string subject,
            string message,
            int mailType,
            bool fightlog,
            long index = 0,
            bool read = false,
            bool saved = false) : base("Mail", account, LogSource.Mailbox)
        {
            Sender = sender;
            Receiver = account;
            Date = date;
            Subject = subject;
            Message = message ?? "";
            Index = index;
            IsRead = read;
            Saved = saved;
            // Only fight logs with raw type 9 are counter-attackable.
            CounterAttackable = fightlog && mailType == 9;

            // For fight logs, raw type 0 or 2 adds the number in the subject to 6 or 26, e.g. type
            // 0 with subject 3 gives 9, and other fight types keep their value. Non-fight types
            // other than 0 are shifted by 20, so 5 gives 25, and 0 stays 0. A non-numeric subject
            // in the first two cases throws from Convert.ToInt32.
            var messageType =
                fightlog ?
                mailType switch
                {
                    0 => 6 + System.Convert.ToInt32(Subject),
                    2 => 26 + System.Convert.ToInt32(Subject),
                    _ => mailType,
                }
                : mailType != 0 ? (20 + mailType) : mailType;

            Type = (MessageType)messageType;

            if (Type is MessageType.WinHarenaFight or MessageType.LostFight)
            {
                var replace = Type == MessageType.LostFight ?
                   Properties.Resources.verloren :
                   Properties.Resources.gewonnen;

                // The server subject, already used for the type, is replaced by a resource text
                // filled with the verloren or gewonnen resource.
                Subject = string.Format(Properties.Resources.NachrichtAngriff, replace);
            }
            else if (Type is MessageType.WinGuildFight or MessageType.LostGuildFight)
            {
                var replace = Type != MessageType.LostGuildFight ?
                   Properties.Resources.gewonnen :
                   Properties.Resources.verloren;

                Subject = string.Format(Properties.Resources.GildenKampfMail, sender.Name, replace);
            }
            else if (Type == MessageType.GuildInvite)
            {
                Subject = Properties.Resources.Gildeneinladung;
                if (!string.IsNullOrEmpty(Message))
                {
                    // message here is the constructor parameter, not the decoded property, so the
                    // raw text goes into the resource format.
                    Message = string.Format(Properties.Resources.GildeneinladungSpez, message);
                }
            }
            else if (Type == MessageType.GuildKick)
            {
                Subject = Properties.Resources.Gildenrauswurf;
                if (!string.IsNullOrEmpty(Message))
                {
                    Message = string.Format(Properties.Resources.GildenrauswurfSpez, message);
                }
            }
            else if (Type == MessageType.GuildDeleted)
            {
                Subject = Properties.Resources.Gildeaufgeloest;
                if (!string.IsNullOrEmpty(Message))
                {
                    Message = string.Format(Properties.Resources.Gildeaufgeloestspez, sender, message);
                }
            }
        }

        public string Subject { get; }

        public Player Sender { get; }

        public Player Receiver { get; }

        public DateTime Date { get; }

        /// <summary>
        /// Null or empty input leaves the current text unchanged, so a message can be filled but
        /// never cleared. Other text passes through SFTools.GetSFDecString before it is stored.
        /// </summary>
        public string Message
        {
            get => message ?? "";
            private set => message = string.IsNullOrEmpty(value) ? message : SFTools.GetSFDecString(value);
        }

        public bool IsRead
        {
            get => isRead;
            set
            {
                if (isRead == value) return;
                isRead = value;
                NotifyPropertyChanged();
            }
        }

        public long Index { get; set; }

        public MessageType Type { get; set; }

        public bool Saved { get; private set; }

        public bool CounterAttackable { get; private set; }

        public MailBox MailBox => Account.Mailbox;

        public bool IsGuildFightMsg => Type is MessageType.LostGuildFight or MessageType.WinGuildFight;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns at once when a body is present, so repeated calls send no request. Failed
        /// requests leave Message empty, and a later call tries again.
        /// </summary>
        public void load()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                return;
            }

            if (Type is MessageType.WinHarenaFight or MessageType.LostFight)
            {
                // Arena mails have no stored body: the fight is replayed by Index, and the text is
                // built from the sender, the outcome and the reward without mushrooms.
                var response = Account.Send(new ReliveFightCommand(Index));

                if (response.IsError)
                {
                    Warn("Could not load arena mail: " + response.ErrorString);
                    return;
                }

                var fightResponse = response.FightResponse;

                if (fightResponse == null)
                {
                    Warn("Could not load arena mail: No fight response");
                    return;
                }

                var replace = Type == MessageType.LostFight ?
                   Properties.Resources.verloren :
                   Properties.Resources.gewonnen;

                Message = string.Format(Properties.Resources.MailArenaattack, Sender.Name, replace)
                          + "\n\n" + fightResponse.Reward.GetStandardRewardLogString(showMushrooms: false);

                return;
            }

            if (Type is MessageType.WinGuildFight or MessageType.LostGuildFight)
            {
                // Guild fights need the opposing guild, found by the sender's name; without it
                // load returns and leaves Message empty.
                var sideGuild = Guild.GetOrFetchGuildByName(Sender.Name, Account);
                if(sideGuild == null) return;

                var response = Account.Send(new ReliveGuildFightCommand(Index, sideGuild));

                if (response.IsError)
                {
                    Warn("Could not relive arena fight: " + response.ErrorString);
                    return;
                }

                var fightResponse = response.FightResponse;

                if (fightResponse == null)
                {
                    return;
                }

                Message = fightResponse.GuildFightInfo(sideGuild, response["ownpetsstats"]);

                return;
            }

            // Other types read the stored text; a null or empty result leaves Message unchanged.
            string standardMessage = Account.Send(new ViewMailCommand(Index)).ViewMail;
            if (standardMessage != null)
            {
                Message = standardMessage;
            }
        }

        public void reply(string message)
        {
            // Replies to the sender through this account's mailbox, with the subject prefixed by
            // RE:.
            MailBox.send(Sender, "RE: " + Subject, message);
        }

        /// <summary>
        /// Undeletable types return false without a server request. The local list and MailCount
        /// change only after the server accepts the delete, and invokeMailCountChanged runs last so
        /// listeners see the new count.
        /// </summary>
        public bool delete()
        {
            if (!Type.IsDeletable())
            {
                return false;
            }

            var args = new GenericEventArgs<Mail> { Value = this };
            BaseProgram.InvokeEvent(OnDeletedMessage, this, args);

            if (MailBox.Account.Send(new DeleteMailCommand(Index)).IsError)
            {
                return false;
            }

            MailBox.AllMails.Remove(this);
            MailBox.MailCount = MailBox.AllMails.Count;
            MailBox.invokeMailCountChanged();
            return true;
        }

        public void save(string file, bool append = false)
        {
            // load runs first so the saved block contains the body whenever it can be fetched.
            load();

            // The block is a separator, then sender, subject and message lines, ending with a line
            // break; literal \n sequences in the Nachricht resource become real line breaks.
            var s = string.Join(Environment.NewLine, "########  ########", string.Format(Properties.Resources.Sender, Sender.Name), string.Format(Properties.Resources.Betreff, Subject), string.Format(Properties.Resources.Nachricht.Replace("\\n", Environment.NewLine), Message), "");

            if (append)
            {
                File.AppendAllText(file, s);
            }
            else
            {
                File.WriteAllText(file, s);
            }
        }

        /// <summary>
        /// Index and Type are not compared, so two mails with the same subject, date, sender and
        /// receiver are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as Mail;
            return o is not null
                        && Subject == o.Subject
                        && Date == o.Date
                        && Equals(Sender, o.Sender)
                        && Equals(Receiver, o.Receiver);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Subject, Date, Sender.Name, Receiver.Name);
        }
    }
}
