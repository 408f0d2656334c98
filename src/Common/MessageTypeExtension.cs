/*
 * Normal messages, won fights, and guild deletion, kick and invite notices count as deletable,
 * while every other message type returns false.
 */
using TorleLix.Common;

namespace TorleLix.Common
{
	/// <summary>
	/// 	Extension methods for message types
	/// </summary>
	public static class MessageTypeExtension
	{
		#region Methods (1) 

		// Public Methods (1) 

		public static bool IsDeletable(this MessageType msg)
		{
			switch (msg)
			{
				case MessageType.Normal:
				case MessageType.WonFight:
				case MessageType.GuildDeleted:
				case MessageType.GuildKick:
				case MessageType.GuildInvite:
					return true;
				default:
					return false;
			}
		}

		#endregion Methods 
	}
}
