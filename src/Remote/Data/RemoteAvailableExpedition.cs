/*
 * Describes one expedition offered to the client, copied from a core AvailableExpedition together
 * with an index chosen by the caller. All members are head data, and the parameterless constructor
 * serves deserialization.
 */
using System;
using System.Linq;
using System.Windows;

namespace TorleLix.Remote.Data
{
	public class RemoteAvailableExpedition : RemoteBaseClass
	{
		public RemoteAvailableExpedition() : base(typeof(RemoteAvailableExpedition).Name)
		{
		}

		/// <summary>
		/// The index is stored as given and not checked, so the caller must already number
		/// expeditions from 1.
		/// </summary>
		public RemoteAvailableExpedition(TorleLix.Common.AvailableExpedition expedition, int index) : base(typeof(RemoteAvailableExpedition).Name)
		{
			Index = index;
			// The target is sent as localized display text rather than as an enum value.
			Target = TorleLix.Common.ExpeditionThingExtensions.ToLocalizedString(expedition.Target);
			DurationSeconds = expedition.AluSec;
			Location1 = expedition.Location1;
			Location2 = expedition.Location2;
			Special = expedition.Special;
		}

		[Comment("index for StartExpedition, from 1")]
		[DataMember(true)]
		public int Index { get; set; }

		[Comment("the thing this expedition is searching for")]
		[DataMember(true)]
		public string Target { get; set; } = "";

		[Comment("thirst for adventure it costs, in seconds")]
		[DataMember(true)]
		public int DurationSeconds { get; set; }

		[DataMember(true)]
		public TorleLix.Common.QuestLocation Location1 { get; set; }

		[DataMember(true)]
		public TorleLix.Common.QuestLocation Location2 { get; set; }

		[Comment("an egg or a daily task, shown as an icon in the game")]
		[DataMember(true)]
		public TorleLix.Common.ExpeditionSpecial Special { get; set; }
	}
}
