/*
 * A player's mailbox keeps received and sent mails, combat logs and claimable reward mails that
 * are parsed from server list strings. updateCombatLog and updateMessageList each parse their list
 * into Mail objects and pass them to the private update, which replaces that type's page and
 * rebuilds AllMails from every page. The same private update recounts unread mails and raises
 * OnMailCountChanged when the total changes. Sending, deleting and marking go through Account.Send
 * commands. After deleting, the public update waits briefly and sends a poll so the server returns
 * fresh lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using TorleLix.Properties;

namespace TorleLix.Common
{
	public class MailBox : GameElement
	{
		#region Fields (4) 

		public List<Mail> AllMails { get; } = new List<Mail>();

		public List<ClaimableMail> AllRewardMails { get; } = new List<ClaimableMail>();
		/// <summary>
		/// Holds one list per mail type, so a combat log refresh does not drop messages and a
		/// message refresh does not drop combat logs.
		/// </summary>
		private readonly Dictionary<MailType, List<Mail>> _mailPages = new Dictionary<MailType, List<Mail>>();
		private int unreadMessages;

		#endregion Fields 

		#region Constructors (1) 

		public MailBox(Account acc) : base("MailBox", acc, LogSource.Account)
		{

		}

		#endregion Constructors 

		#region Delegates and Events (1) 

		// Events (1) 

		/// <summary>
		///     Is Fired, whenever the number of mails changes
		/// </summary>
		public event EventHandler<GenericEventArgs<int>> OnMailCountChanged;

		#endregion Delegates and Events 

		#region Properties (3) 

		/// <summary>
		///     Gets the number of mails
		/// </summary>
		public int MailCount { get; set; }

		/// <summary>
		///     Gets the number of unread messages
		/// </summary>
		public int UnreadMessages
		{
			get => unreadMessages;
			set
			{
				// Skipping equal values means the account is notified only on a real change.
				if (unreadMessages == value)
				{
					return;
				}

				unreadMessages = value;
				Account.NotifyPropertyChanged(nameof(UnreadMessages));
			}
		}

		#endregion Properties 

		#region Methods (19) 

		// Public Methods (18) 

		/// <summary>
		///     Gets all mails
		/// </summary>
		public IEnumerable<Mail> getMails()
		{
			// Returns a new read-only copy of the mails received by this account, so callers can
			// enumerate it while mails are deleted.
			var allmsgs = new List<Mail>();

			allmsgs.AddRange(AllMails
				.Where(m => m.Receiver.Equals(Account)));

			return new ReadOnlyCollection<Mail>(allmsgs);
		}

		/// <summary>
		///     Gets all sent mails
		/// </summary>
		public IEnumerable<Mail> getSentMails()
		{
			var allmsgs = new List<Mail>();

			allmsgs.AddRange(AllMails
				.Where(m => m.Sender.Equals(Account)));

			return new ReadOnlyCollection<Mail>(allmsgs);
		}

		/// <summary>
		///     Sends a mail
		/// </summary>
		/// <param name="receiver">The receiver</param>
		/// <param name="subject">The subject</param>
		/// <param name="message">The content</param>
		public bool send(Player receiver, string subject, string message)
		{
			Account.Log.writeLog(string.Format(Resources.sendeMail, receiver.Name), LogWeight.Info, LogSource.Mailbox);
			return !Account.Send(new SendMailCommand(receiver, subject, message)).IsError;
		}

		/// <summary>
		///     Sends a mail
		/// </summary>
		/// <param name="subject">The subject</param>
		/// <param name="message">The content</param>
		/// <param name="receiver">The receiver</param>
		public bool send(string subject, string message, params Player[] receiver)
		{
			// Every receiver is tried even after a failure. The result is true only if no send
			// returned an error, and it is also true for an empty receiver list.
			var allSent = true;
			Account.Log.writeLog(string.Format(Resources.sendeMail, Extensions.Join(receiver, ',')), LogWeight.Info, LogSource.Mailbox);
			for (var i = 0; i < receiver.Length; i++)
			{
				if (Account.Send(new SendMailCommand(receiver[i], subject, message)).IsError)
				{
					allSent = false;
				}
			}

			return allSent;
		}

		/// <summary>
		///     Deletes a mail
		/// </summary>
		/// <param name="mail">The mail to be deleted</param>
		public void delete(params Mail[] mail)
		{
			var counter = 0;
			// Mails are deleted in ascending Index order. Only mails whose delete reports success
			// are counted in the log.
			var msgs = mail.OrderBy(item => item.Index).ToArray();

			foreach (var item in msgs)
			{
				if (item.delete())
				{
					counter++;
				}
			}
			Account.Log.writeLog(string.Format(Resources.loescheMail, counter), LogWeight.Info, LogSource.Mailbox);

			update();
		}

		/// <summary>
		///     Deletes a message by type
		/// </summary>
		/// <param name="type">Message type to delete</param>
		public void DeleteAll(DeleteType type)
		{
			var counter = 0;
			switch (type)
			{
				case DeleteType.All:
					// Every case enumerates a fresh copy from getMails, so only received mails are
					// considered and deleting one does not change the sequence being looped over.
					foreach (var msg in getMails())
					{
						if (msg.delete())
						{
							counter++;
						}
					}
					break;
				case DeleteType.AllFights:
					foreach (var msg in getMails())
					{
						if (msg.Type == MessageType.WonFight || msg.Type == MessageType.LostFight)
						{
							if (msg.delete())
							{
								counter++;
							}
						}
					}
					break;
				case DeleteType.WonFights:
					foreach (var msg in getMails())
					{
						if (msg.Type == MessageType.WonFight && msg.delete())
						{
							counter++;
						}
					}
					break;
				case DeleteType.LostFights:
					foreach (var msg in getMails())
					{
						if (msg.Type == MessageType.LostFight && msg.delete())
						{
							counter++;
						}
					}
					break;
				case DeleteType.GuildInvites:
					foreach (var msg in getMails())
					{
						if (msg.Type == MessageType.GuildInvite && msg.delete())
						{
							counter++;
						}
					}
					break;
				case DeleteType.Read:
					foreach (var msg in getMails())
					{
						if (msg.IsRead && msg.delete())
						{
							counter++;
						}
					}
					break;
				case DeleteType.AllSF:
					foreach (var msg in getMails())
					{
						if (msg.Sender.Name == "Shakes & Fidget" && msg.delete())
						{
							counter++;
						}
					}
					break;
			}

			Account.Log.writeLog(string.Format(Resources.loescheMail, counter), LogWeight.Info, LogSource.Mailbox);

			update();
		}

		/// <summary>
		///     Updates the combatlog.
		/// </summary>
		/// <param name="combatloglist">The combatloglist.</param>
		public void updateCombatLog(string combatloglist)
		{
			var newmail = new List<Mail>();
			// Splitting on both separators flattens the list into fields, read six per record: id,
			// sender name, subject, an int value, a server timestamp and a flag that is true only
			// for "1". The loop runs Length/6 times, so with "a,b,c,d,e,f;" there are 7 fields,
			// which gives one record, and the trailing empty field is ignored.
			var msgs = combatloglist.Split(new[] { ',', ';' });
			for (var i = 0; i <= Convert.ToInt32(msgs.Length / 6) - 1; i++)
			{
				// An empty id ends parsing, so no records after it are read.
				if (msgs[i * 6] == "")
				{
					break;
				}

				var from = new Player(Account.Server) { Name = msgs[i * 6 + 1] };
				
				newmail.Add(new Mail(Account, from, Account.Server.GetLocalTime(Convert.ToInt64(msgs[i * 6 + 4])),
						     msgs[i * 6 + 2], null, Convert.ToInt32(msgs[i * 6 + 3]), true,
						     Convert.ToInt64(msgs[i * 6]), false, (msgs[i * 6 + 5] == "1")));
			}

			update(newmail, MailType.Combat);
		}

		/// <summary>
		///     Updates the mailbox.
		/// </summary>
		/// <param name="messagelist">The messagelist.</param>
		public void updateMessageList(string messagelist)
		{
			var newmail = new List<Mail>();

			foreach (var rew in messagelist.Split(';'))
			{
				var parts = rew.Split(',');

				// A short record or an empty id stops the whole loop rather than skipping that
				// record.
				if (parts.Length < 3 || parts[0] == "")
				{
					break;
				}

				var from = new Player(Account.Server) { Name = parts[1] == "admin" ? "Shakes & Fidget" : parts[1] };

				var tmp = rew;
				// Drops the last field, which is the timestamp. The search then starts at the
				// position where the third field begins, found by adding the lengths of the first
				// three fields and their two commas, and it resumes after the third comma. For
				// "5,bob,0,12,1700" the search starts at 6 and the body is "12".
				tmp = tmp.Substring(0, tmp.LastIndexOf(','));
				tmp = tmp.Substring(tmp.IndexOf(',', parts[0].Length + parts[1].Length + parts[2].Length + 2) + 1);
				var misc = 0;
				// The body is stored as an int only if the whole text parses. Otherwise the value
				// stays 0.
				if (int.TryParse(tmp, out var parsed)) misc = parsed;

				newmail.Add(new Mail(Account, from, Account.Server.GetLocalTime(Convert.ToInt64(parts.Last()))
										  , tmp.GetSFDecString(), null, misc, false
										  , Convert.ToInt64(parts[0]), parts[2] != "0"));
			}
			update(newmail, MailType.Message);
		}

		public void updateRewardMails(string pendingrewards)
		{
			var parts = pendingrewards.MakeList();
			AllRewardMails.Clear();
			// The check i + 5 < Count reads only complete six-field records, so a trailing partial
			// record is ignored. The list is cleared first, so each call replaces the rewards.
			for (var i = 0; i + 5 < parts.Count; i += 6)
			{
				var data = parts.Slice(i, (i + 6) - i);

				// Any unknown status code is treated as Claimed.
				var status = data[1] switch
				{
					"0" => ClaimableStatus.Unread,
					"1" => ClaimableStatus.Read,
					"2" => ClaimableStatus.Claimed,
					_ => ClaimableStatus.Claimed
				};
				var type = data[2] switch
				{
					"10" => ClaimableMailType.Coupon,
					"11" => ClaimableMailType.SupermanDelivery,
					"12" => ClaimableMailType.TwitchDrop,
					_ => ClaimableMailType.GenericDelivery
				};

				AllRewardMails.Add(new ClaimableMail()
				{
					Typ = type,
					MsgId = long.Parse(data[0]),
					Status = status,
					Name = data[3],
					Received = Account.Server.GetLocalTime(long.Parse(data[4])),
					ClaimableUntil = Account.Server.GetLocalTime(long.Parse(data[5])),
				});
			}
		}

		public override string ToString()
		{
			// Shows received mails with unread mails in brackets, for example "12 (3)".
			return $"{getMails().Count()} ({UnreadMessages})";
		}

		/// <summary>
		///     Updates the mailbox and combatlog.
		/// </summary>
		public void update()
		{
			// Waits 300 ms, then polls so the server sends updated mail and combat log lists,
			// which are processed by the update methods.
			Thread.Sleep(300);
			Account.Send(new PollCommand());
		}

		#endregion Methods 

		#region Translation (2)

		/// <summary>
		///     Fires the OnMailCountChanged event
		/// </summary>
		public void invokeMailCountChanged() => BaseProgram.InvokeEvent(OnMailCountChanged, this, new GenericEventArgs<int> { Value = MailCount });

		void update(List<Mail> newMail, MailType type)
		{
			// AllMails is rebuilt from all pages so that replacing one type's page keeps the
			// others.
			AllMails.Clear();
			_mailPages[type] = newMail;
			foreach (var item in _mailPages.Values)
			{
				AllMails.AddRange(item);
			}

			// Counts only unread Normal messages unless the global setting says to count unread
			// mails of every type.
			UnreadMessages = AllMails.Count(m => !m.IsRead && (GlobalSettings.Settings.CountAllUnreadMessages || m.Type == MessageType.Normal));

			// The left operand reads the old count before the assignment stores the new one. For
			// example, going from 4 to 5 is true, and the event fires with Value 5.
			if (MailCount != (MailCount = AllMails.Count))
			{
				invokeMailCountChanged();
				Account.NotifyPropertyChanged("Mailbox");
			}
		}

		#endregion Translation

		/// <summary>
		///     Secure mails to file
		/// </summary>
		public void archive(string filename)
		{
			// The file is removed first so it starts empty before each received mail is saved to
			// it.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			foreach (var item in getMails())
			{
				item.save(filename, true);
			}
		}

		/// <summary>
		/// Marks possible countern for usage in reroll. Might flood the mailbox with unwanted "bot is countering" mails, so remove them if found
		/// </summary>
		public List<Mail> GetPossibleCounterattacks()
		{
			// With the reroll setting off, nothing is marked and an empty list is returned.
			if (!Account.Settings.FortressAttackUseCombatlogForReroll)
			{
				return new List<Mail>();
			}

			var secondsCounterSetInside = 0;
			// The first pass unmarks saved mails of the FortressDefenseNoPossibleAttack type,
			// pausing 1 to 2 seconds after each unmark. Other saved mails increase
			// secondsCounterSetInside.
			for (var i = 0; i < AllMails.Count; i++)
			{
				var mail = AllMails[i];
				if (!mail.Saved)
				{
					continue;
				}

				if (mail.Type == MessageType.FortressDefenseNoPossibleAttack)
				{
					if (Account.Send(new MarkCombatLogCommand(mail.Index, false)).IsError)
					{
						// A value of 100 acts as a stop value. Later passes skip marking once it
						// is reached.
						secondsCounterSetInside = 100; // bail
						break;
					}

					SFTools.SleepRandomSeconds(1, 2);
				}
				else
				{
					secondsCounterSetInside++;
				}
			}

			var foundCounterMails = new List<Mail>();
			// The second pass collects every counter-attackable mail. Unsaved ones are marked as
			// saved only while secondsCounterSetInside stays below 100. After an error, marking
			// stops but mails are still collected.
			for (var i = 0; i < AllMails.Count; i++)
			{
				var mail = AllMails[i];
				if (!mail.CounterAttackable)
				{
					continue;
				}

				foundCounterMails.Add(mail);

				if (!mail.Saved && secondsCounterSetInside < 100)
				{
					if (Account.Send(new MarkCombatLogCommand(mail.Index, true)).IsError)
					{
						secondsCounterSetInside = 100; // bail
						continue;
					}

					SFTools.SleepRandomSeconds(1, 2);
				}
			}

			return foundCounterMails;
		}
	}

	/// <summary>
	/// A plain holder for one reward mail, filled by updateRewardMails from six server fields.
	/// </summary>
	public class ClaimableMail
	{
		public long MsgId { get; set; }
		public ClaimableMailType Typ { get; set; }
		public ClaimableStatus Status { get; set; }
		public string Name { get; set; } = "";
		public DateTime Received { get; set; }
		public DateTime ClaimableUntil { get; set; }
	}
}
