/*
 * Caches hall-of-fame players and guilds fetched through a randomly chosen account of the server.
 * Each load method sends a ranking query by position, name or page and passes the rows to an
 * update overload. The update overloads keep each name once and raise OnNewPlayer or OnNewGuild
 * only the first time a name is seen.
 */
namespace TorleLix.Common;

public class HallOfFame : BaseClass
{
	/// <summary>
	/// Keyed by name to drop duplicates across overlapping queries; the public lists keep discovery
	/// order.
	/// </summary>
	private readonly Dictionary <string, Guild> _guildRanks;

	private readonly Dictionary <string, OtherPlayer> _playerRanks;

	public HallOfFame ( Server server ) : base ( "HallOfFame" )
	{
		_guildRanks = [ ];
		_playerRanks = [ ];
		Player = [ ];
		Guilds = [ ];
		Server = server;
	}

	public List <Player> Player { get; }

	public List <Guild> Guilds { get; }

	public Server Server { get; }

	public event EventHandler <GenericEventArgs <Player>>? OnNewPlayer;

	public event EventHandler <GenericEventArgs <Guild>>? OnNewGuild;

	public void loadPlayerPage ( int page, bool loadplayer = true )
	{
		var curAccount = Server.GetRandomAccount ( true );

		if ( curAccount != null )
		{
			// Centres the query on rank page × 30 + 1 with 15 rows either side. Example: page 2
			// centres on rank 61.
			var resp = curAccount.Send ( new HallOfFameCharacterCommand ( ( page * 30 ) + 1, 15, 15 ) );
			update ( resp.OtherPlayerHoF, loadplayer );
		}
	}

	public void loadPlayerPage ( bool loadplayer = true, string? name = "" )
	{
		var curAccount = Server.GetRandomAccount ( true );

		if ( curAccount != null )
		{
			var resp = curAccount.Send ( new HallOfFameCharacterCommand ( name ?? "", 15, 15 ) );
			update ( resp.OtherPlayerHoF, loadplayer );
		}
	}

	public List <Player> loadPlayerRange ( int startPos, int endPos, bool loadplayer = true )
	{
		var list = new List <Player> ( );

		// Each step covers 15 rows either side of its centre. Example: start 100, end 150 queries
		// centres 85, 115 and 145, spanning roughly 70 to 160.
		for ( var i = startPos - 15; i <= endPos + 15; i += 30 )
		{
			var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameCharacterCommand ( i, 15, 15 ) );
			list.AddRange ( update ( resp.OtherPlayerHoF, loadplayer ) );
		}

		return list;
	}

	public List <Player> loadPlayerBefore ( int startPos, bool loadplayer = true )
	{
		var list = new List <Player> ( );
		// 29 rows before the start and none after; loadPlayerNext mirrors this.
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameCharacterCommand ( startPos - 1, 29, 0 ) );
		list.AddRange ( update ( resp.OtherPlayerHoF, loadplayer ) );

		return list;
	}

	public List <Player> loadPlayerNext ( int startPos, bool loadplayer = true )
	{
		var list = new List <Player> ( );
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameCharacterCommand ( startPos + 1, 0, 29 ) );
		list.AddRange ( update ( resp.OtherPlayerHoF, loadplayer ) );

		return list;
	}

	public Player? loadPlayer ( int pos, bool loadplayer = true )
	{
		var list = new List <Player> ( );
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameCharacterCommand ( pos, 0, 0 ) );
		list.AddRange ( update ( resp.OtherPlayerHoF, loadplayer ) );

		if ( list.Count == 0 )
		{
			return null;
		}

		return list [ 0 ];
	}

	/// <summary>
	/// With loadplayer, each name is looked up again and skipped if no details come back. A known
	/// name with fresh details replaces its cache entry. A new name is cached, listed and
	/// announced. A known name without details returns the ranking row and leaves the cache
	/// untouched.
	/// </summary>
	public List <OtherPlayer> update ( List <OtherPlayer>? resp, bool loadplayer = true )
	{
		var list = new List <OtherPlayer> ( );

		foreach ( var p in resp ?? [ ] )
		{
			OtherPlayer? op = null;

			if ( loadplayer )
			{
				var pr = Server.GetRandomAccount ( true ).Send ( new CharacterCommand ( p.Name ) );

				if ( pr?.OtherPlayer == null )
				{
					continue;
				}

				op = pr.OtherPlayer;
			}

			if ( _playerRanks.ContainsKey ( p.Name ) && op != null )
			{
				_playerRanks [ p.Name ] = op;
				list.Add ( op );
			}
			else
			if ( _playerRanks.TryAdd ( p.Name, op ??= p ) )
			{
				list.Add ( op );
				Player.Add ( op );

				BaseProgram.InvokeEvent ( OnNewPlayer, this, new GenericEventArgs <Player> { Value = op } );
			}
			else
			{
				list.Add ( p );
			}
		}

		return list;
	}

	public void loadGuildPage ( )
	{
		var curAccount = Server.GetRandomAccount ( true );

		if ( curAccount != null )
		{
			var resp = curAccount.Send ( new HallOfFameGuildCommand ( 15, 15 ) );
			update ( resp.HofGuilds );
		}
	}

	public void loadGuildBefore ( int startPos )
	{
		var curAccount = Server.GetRandomAccount ( true );

		if ( curAccount != null )
		{
			var resp = curAccount.Send ( new HallOfFameGuildCommand ( startPos - 1, 29, 0 ) );
			update ( resp.HofGuilds );
		}
	}

	public void loadGuildNext ( int startPos )
	{
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameGuildCommand ( startPos + 1, 0, 29 ) );
		update ( resp.HofGuilds );
	}

	public void loadGuildPage ( int page )
	{
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameGuildCommand ( ( page * 30 ) + 1, 15, 15 ) );
		update ( resp.HofGuilds );
	}

	public void loadGuildPage ( string name )
	{
		var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameGuildCommand ( name, 15, 15 ) );
		update ( resp.HofGuilds );
	}

	public void loadGuildRange ( int startPos, int endPos )
	{
		if ( startPos < 1 )
		{
			startPos = 1;
		}

		// Steps of 15 with 15 rows either side overlap; the name-keyed update keeps duplicates
		// out.
		for ( var i = startPos; i <= endPos; i += 15 )
		{
			var resp = Server.GetRandomAccount ( true ).Send ( new HallOfFameGuildCommand ( i, 15, 15 ) );
			update ( resp.HofGuilds );
		}
	}

	public void update ( List <GuildData>? guilds )
	{
		foreach ( var guild in guilds ?? [ ] )
		{
			var g = Guild.GetOrFetchGuildByName ( guild.Name, Server, null );
			if ( g == null )
			{
				continue;
			}

			// Rank and honour are overwritten on every sighting, but the event fires only for a
			// guild's first one.
			g.Rank = guild.Rank;
			g.Honor = guild.Honor;

			if ( _guildRanks.TryAdd ( guild.Name, g ) )
			{
				Guilds.Add ( g );
				BaseProgram.InvokeEvent ( OnNewGuild, this, new GenericEventArgs <Guild> { Value = g } );
			}
		}
	}
}
