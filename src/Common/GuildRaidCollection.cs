/*
 * Turns a JSON resource of guild raids into a map from raid type to raid, and loads it once on
 * demand. ParseRaidsList reads an object keyed by raid-type names and builds one GuildRaid per
 * key. RaidGlobalInfos runs that parser through the resource updater on first use. Raids copies
 * the map's values into a list.
 */
#nullable enable
using TorleLix.Api;

using System.Text.Json;
using System.Text.Json.Nodes;

namespace TorleLix.Common;

public sealed class GuildRaidCollection : BaseClass
{
	public GuildRaidCollection ( ) : base ( "Guild Raid Collection" )
	{
	}

	internal static Dictionary <GuildRaidType, GuildRaid>? ParseRaidsList ( string rawValue )
	{
		// Null or empty input yields null, which the lazy loader below turns into an empty map.
		if ( string.IsNullOrEmpty ( rawValue ) ) return null;

		try
		{
			var rawData = JsonSerializer.Deserialize ( rawValue, SFSerializerContext.Default.DictionaryStringJsonObject );
			if ( rawData == null ) return null;

			var finalValue = new Dictionary <GuildRaidType, GuildRaid> ( );

			foreach ( var (key, rawRaid) in rawData )
			{
				// Keys are matched against the enum names without regard to case; unknown sections
				// are logged and skipped rather than failing the whole parse.
				if ( key == null || !Enum.TryParse <GuildRaidType> ( key, true, out var raidType ) )
				{
					Log.GeneralLog.Error ( $"Could not parse dungeon file section {key}", LogSource.Dungeon );

					continue;
				}

				var gold = rawRaid.Get ( "price", 0 );
				var id = rawRaid.Get ( "id", 0 );
				var monster = rawRaid.Get <JsonArray> ( "monsters", null ).OfType <JsonNode> ( )
									 .Select ( raw => Monster.ParseJson ( raw, null ) ).ToList ( );
				var bossNode = rawRaid [ "boss" ];

				// A raid with no boss node is dropped without a log entry; TryAdd keeps the first
				// raid when two keys parse to the same type.
				if ( bossNode != null )
				{
					var boss = Monster.ParseJson ( bossNode, null );
					finalValue.TryAdd ( raidType, new GuildRaid ( raidType, monster, boss, gold, id ) );
				}
			}

			return finalValue;
		}
		catch ( Exception ex )
		{
			// Any exception discards everything parsed so far, so callers get null, never a
			// partial map.
			Log.GeneralLog.writeLog ( "Could not parse guild raids", LogWeight.Error, LogSource.Dungeon, ex );

			return null;
		}
	}

	internal static readonly Lazy <Dictionary <GuildRaidType, GuildRaid>> RaidGlobalInfos = new ( ( ) =>
	 {
		 try
		 {
			 // Result blocks the first caller until the update finishes; a null parse or any
			 // exception leaves an empty map, never null.
			 return TorleLixApi.Resources.UpdateResourceAsync ( RemoteResource.GuildRaids, ParseRaidsList ).Result ?? new Dictionary <GuildRaidType, GuildRaid> ( );
		 }
		 catch ( Exception ex )
		 {
			 Log.GeneralLog.writeLog ( ex );
			 return new Dictionary <GuildRaidType, GuildRaid> ( );
		 }
	 } );

	/// <summary>
	/// Filled during type initialization, which forces the lazy value; static initializers run in
	/// textual order, so this must stay below RaidGlobalInfos.
	/// </summary>
	public static readonly List <GuildRaid> Raids =
		RaidGlobalInfos.Value.Select ( a => a.Value ).ToList ( );
}
