using System.Windows;

namespace TorleLix.Remote.Data
{
	/// <summary>
	/// What /api/arena/attack takes: the opponent and whether to pay with a mushroom if the free fight isn't ready
	/// </summary>
	public class RemoteArenaAttackRequest : RemoteBaseClass
	{
		/// <summary>
		/// Parameterless so DeserializeInternal can create it with Activator.CreateInstance and
		/// then fill it from the request body.
		/// </summary>
		public RemoteArenaAttackRequest() : base(typeof(RemoteArenaAttackRequest).Name)
		{
		}

		[Comment("name of the player to attack")]
		[DataMember(false)]
		public string Opponent { get; set; } = "";

		[Comment("true pays with a mushroom when the free fight isn't ready. Missing or false refuses such a fight")]
		[DataMember(false)]
		public bool Mushrooms { get; set; }
	}
}
