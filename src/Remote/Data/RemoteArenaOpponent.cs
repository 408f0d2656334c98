/*
 * Describes one arena opponent for the remote client, built by FromPlayer from a core player plus
 * a simulated win rate. Members marked DataMember(true) form the head and are sent even when only
 * the head is requested. Armor, health, attributes, damage, equipment and portrait appear only in
 * the full output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TorleLix.Remote.Data
{
	/// <summary>
	/// One arena opponent the client can fight, placed the way the game places them on the arena page
	/// </summary>
	public class RemoteArenaOpponent : RemoteBaseClass
	{
		public RemoteArenaOpponent() : base(typeof(RemoteArenaOpponent).Name)
		{
		}
		[DataMember(true)]
		public string Name { get; set; } = "";

		[DataMember(true)]
		public int Level { get; set; }

		[DataMember(true)]
		public TorleLix.Common.ClassType Class { get; set; }

		[DataMember(true)]
		public TorleLix.Common.RaceType Race { get; set; }

		[DataMember(true)]
		public string GuildName { get; set; } = "";

		[DataMember(true)]
		public int Rank { get; set; }

		[DataMember(true)]
		public long Honor { get; set; }

		[DataMember(false)]
		public int Armor { get; set; }

		[DataMember(false)]
		public long Health { get; set; }

		[Comment("base value per attribute, add BonusAttributes for the total. Endurance is Constitution")]
		[DataMember(false)]
		public Dictionary<TorleLix.Common.Skilltype, long> BaseAttributes { get; set; } = new();

		[Comment("bonus per attribute from items, on top of BaseAttributes")]
		[DataMember(false)]
		public Dictionary<TorleLix.Common.Skilltype, long> BonusAttributes { get; set; } = new();

		[DataMember(false)]
		public long MinDamageBase { get; set; }

		[DataMember(false)]
		public long MaxDamageBase { get; set; }

		[Comment("items the player wears")]
		[DataMember(false)]
		public RemoteEquipment? Equipment { get; set; }

		[Comment("face parts of the character portrait")]
		[DataMember(false)]
		public RemotePortrait? Portrait { get; set; }

		[Comment("simulated win chance in percent (0-100)")]
		[DataMember(true)]
		public decimal WinChancePercent { get; set; }

		/// <summary>
		/// winRate is a fraction that becomes a percent rounded to one decimal with Math.Round's
		/// default to-even rule, so 0.6234 gives 62.34 and then 62.3, and 0.6225 gives 62.25 and
		/// then 62.2.
		/// </summary>
		public static RemoteArenaOpponent FromPlayer(TorleLix.Common.Player opponent, decimal winRate)
		{
			var remote = new RemoteArenaOpponent
			{
				Name = opponent.Name,
				Level = opponent.Level,
				Class = opponent.Class,
				Race = opponent.Race,
				GuildName = opponent.GuildName,
				Rank = opponent.Rank,
				Honor = opponent.Honor,
				Armor = opponent.Armor,
				Health = opponent.Health,
				MinDamageBase = opponent.MinDamageBase,
				MaxDamageBase = opponent.MaxDamageBase
			};

			// The player's key/value pairs are turned into dictionaries, and ToDictionary throws
			// if a skill type occurs twice; the serializer sends each entry as a single-key object
			// in an array.
			remote.BaseAttributes = opponent.BaseAttributes.ToDictionary(kv => kv.Item1, kv => kv.Item2);
			remote.BonusAttributes = opponent.BonusAttributes.ToDictionary(kv => kv.Item1, kv => kv.Item2);
			remote.Equipment = new RemoteEquipment(opponent.Equipment);
			// Equipment is always wrapped, but Portrait stays null for a player without one, and
			// the serializer then leaves that key out entirely.
			remote.Portrait = opponent.Portrait != null ? new RemotePortrait(opponent.Portrait) : null;
			remote.WinChancePercent = Math.Round(winRate * 100, 1);

			return remote;
		}
	}
}
