/*
 * Reports a remote action's outcome as a success flag plus, on failure, an error text; Done and
 * Refused build the two cases, and From picks one from a core response.
 */
using System.Windows;

namespace TorleLix.Remote.Data
{
	public class RemoteActionResult : RemoteBaseClass
	{
		public RemoteActionResult() : base(typeof(RemoteActionResult).Name)
		{
		}

		/// <summary>
		/// Private, so results come only from the factories; the public parameterless constructor
		/// remains for deserialization.
		/// </summary>
		private RemoteActionResult(bool success, string error) : base(typeof(RemoteActionResult).Name)
		{
			Success = success;
			Error = error;
		}

		[DataMember(true)]
		public bool Success { get; set; }

		[Comment("why the action failed, either our own check or the game server's error text. Missing on success")]
		[DataMember(true)]
		public string? Error { get; set; }

		public static RemoteActionResult Done()
		{
			return new RemoteActionResult(true, null);
		}

		public static RemoteActionResult Refused(string reason)
		{
			return new RemoteActionResult(false, reason);
		}

		public static RemoteActionResult From(TorleLix.Common.Response response)
		{
			if (!response.IsError)
			{
				return Done();
			}

			return Refused(response.ErrorString!);
		}
	}
}
