/*
 * Schedules an account's guild activities: joining fights and defenses, the guild portal fight,
 * starting attacks or raids, and hydra pet battles. ReadyGuildFights and FightGuildPortal each put
 * their action off by a random GetDelay wait, kept in DelayedJoinUntil and DelayedPortalUntil. The
 * two waits are linked: when one is already pending, the other reuses it or moves it to its own
 * time, so both actions run on the same later call. A default value means no wait is set. The
 * first call after the wait runs the action and clears the field.
 */
namespace TorleLix.Common;

public sealed class GuildTasker : Tasker
{
	private readonly Account adx;
	public GuildTasker(Account acc) : base(acc, LogSource.Guild)
	{
		adx = acc;
	}

	/// <summary>
	/// default means no join wait is scheduled; a past non-default value means the wait has lapsed
	/// and the join is due.
	/// </summary>
	private DateTime DelayedJoinUntil;
	private DateTime DelayedPortalUntil;
	/// <summary>
	/// Set one hour after every portal attempt, successful or not, to throttle retries.
	/// </summary>
	private DateTime NextPortalCheck;
	public Guild? Guild => adx.Guild;

	public void ReadyGuildFights()
	{
		if (!Settings.GuildFights) return;
		if (Guild == null) return;
		var now = DateTime.Now;

		// Returns the sooner of the upcoming fight and defense the account has not joined yet. It
		// returns null when both are joined or neither is upcoming. A fight counts only when it is
		// a raid or has a target guild id.
		DateTime? getEarliestFight()
		{
			if (adx.AttackStatus == AttackState.Both) return null;
			DateTime? earliestFight = null;
			if (Guild.NextFight > now)
			{
				if (Guild.IsRaid || Guild.AttackedGuildID > 0)
				{
					if (adx.AttackStatus != AttackState.Fight) earliestFight = Guild.NextFight;
				}
			}

			if (Guild.NextDefense > now && adx.AttackStatus != AttackState.Defense)
			{
				if (!earliestFight.HasValue || Guild.NextDefense < earliestFight.Value) earliestFight = Guild.NextDefense;
			}

			return earliestFight;
		}

		if (DelayedJoinUntil > now) return;
		var earliest = getEarliestFight();
		DateTime nextFight;
		if (earliest != null) nextFight = earliest.Value;
		else return;

		// Only the first pass schedules a wait; once it lapses the field still holds that time, so
		// control falls through to joining.
		if (DelayedJoinUntil == default)
		{
			var delay = GetDelay();
			var desiredTime = now + delay;

			// Waits only if the join would still land at least 5 minutes before the fight.
			// Example: now 10:00, delay 20 min, fight 10:30: 10:25 > 10:20, so wait. A fight at
			// 10:22 joins at once.
			if (nextFight.AddMinutes(-5) > desiredTime)
			{
				var portalDelayed = DelayedPortalUntil;

				// If a portal wait ends sooner, reuse it. Otherwise push a pending portal wait to
				// this time, so both run together.
				if (portalDelayed > now && portalDelayed < desiredTime)
				{
					DelayedJoinUntil = portalDelayed;
				}
				else
				{
					DelayedJoinUntil = desiredTime;
					if (portalDelayed > now)
						DelayedPortalUntil = desiredTime;
				}

				// do it later
				InfoFmt(Properties.Resources.GuildFightWait, (int)delay.TotalMinutes);

				return;
			}
		}

		Info(Properties.Resources.GuildFightWaitDone);
		RegisterForGuildFights(true);
		// Cleared so the next fight gets a fresh random delay.
		DelayedJoinUntil = default;
	}

	public void FightGuildPortal()
	{
		// Needs level 99 or more; once the portal is completed the setting is switched off, so
		// later calls return at the first check.
		if (!Settings.GuildPortal || adx.Level < 99) return;
		if (Guild == null) return;
		if (Guild.Portal.isCompleted)
		{
			Info(Properties.Resources.GuildPortalFinish);
			Settings.GuildPortal = false;

			return;
		}

		if (adx.HasGuildPortalFought) return;

		var now = DateTime.Now;
		if (NextPortalCheck > now || DelayedPortalUntil > now) return;
		// Nothing happens within a day of joining the guild; RegisterForGuildFights keeps the same
		// rule.
		if (now <= adx.JoinedGuild.AddDays(1)) return;

		if (Settings.GuildPortalAfterQuests && !IsAfterQuests())
		{
			return;
		}

		if (DelayedPortalUntil == default)
		{
			var delay = GetDelay();
			var desiredTime = now + delay;

			var serverTime = adx.Server.CurrentTime;

			// Delays only when the delayed time stays on the same server day; if the wait would
			// cross server midnight, the fight happens at once.
			if (serverTime.Date == (serverTime + delay).Date)
			{
				var fightDelayed = DelayedJoinUntil;

				if (fightDelayed > now && fightDelayed < desiredTime)
				{
					DelayedPortalUntil = fightDelayed;
				}
				else
				{
					DelayedPortalUntil = desiredTime;
					if (fightDelayed > now)
						DelayedJoinUntil = desiredTime;
				}

				// do it later
				InfoFmt(Properties.Resources.GuildPortalWait, (int)delay.TotalMinutes);

				return;
			}
		}

		// Refreshes the guild and checks the flag again, because the refreshed state may show the
		// portal already fought.
		Guild.UpdateGuild(adx);

		if (adx.HasGuildPortalFought)
		{
			Warn("Prevented invalid guild portal battle");

			return;
		}

	var response = GuildPortal.enter(adx);
		if (response == null || response.IsError)
		{
			var error = response == null ? "Response is null" : response.ErrorString;

			WarnFmt(Properties.Resources.GuildPortalFailure, error);
String debug = $"DEBUG: Last fought time: {this.adx.LastGuildPortalFought} - Server Time: {this.adx.Server.CurrentTime}";
			Warn(debug);                                                    
			WarnFmt(Properties.Resources.TryAgainIn, 60);
		}

		NextPortalCheck = now + TimeSpan.FromHours(1);
		DelayedPortalUntil = default;
		Guild.UpdateGuild(adx);
	}


	/// <summary>
	/// Random.Next excludes its upper bound. Max is at least 1 and min is clipped to max. Example:
	/// min 10, max 30 gives 10 to 29 minutes; min 40, max 30 gives exactly 30.
	/// </summary>
	private TimeSpan GetDelay()
	{
		var maxWait = int.Max(1, Settings.GuildMaxWaitTime);
		var minWait = int.Min(Settings.GuildMinWaitTime, maxWait);

		return TimeSpan.FromMinutes(Random.Shared.Next(minWait, maxWait));
	}

	public void StartGuildAttacks()
	{
		var now = DateTime.Now;

		void startRaid()
		{
			var response = adx.Send(new StartRaidCommand());
			if (response.IsError)
			{
				Warn(Properties.Resources.ErrGuildFight + ": " + response.ErrorString);

				return;
			}

			InfoFmt(Properties.Resources.RaidStarted, Guild.NextRaid.ToLocalizedString());
		}

		// Minutes elapsed since the target time of day, wrapped over midnight; true for 1 to 90.
		// Example: target 23:30, now 00:15: (15 − 1410 + 1440) % 1440 = 45, true. The target
		// minute itself gives 0, false.
		bool isShortlyAfter(TimeSpan target)
		{
			var currentMinutesOfDay = (int)now.TimeOfDay.TotalMinutes;
			var targetMinutesOfDay = (int)target.TotalMinutes;

			var diff = (currentMinutesOfDay - targetMinutesOfDay + 1440) % 1440;

			return diff > 0 && diff <= 90;
		}

		if (Guild == null) return;

		// Attacks and raids are only started when the guild has no upcoming fight.
		if (Guild.NextFight < now)
		{
			if (Settings.StartGuildRaid)
			{
				var raidTime = Settings.StartGuildRaidDateTime;

				// Within 12 hours before the one-off raid time it waits; at or after that time it
				// starts the raid and clears the setting. Further off, the checks below run.
				if (now.AddHours(12) >= raidTime)
				{
					if (now < raidTime)
					{
						return;
					}

					startRaid();

					Settings.StartGuildRaid = false;

					return;
				}
			}

			if (Settings.StartReoccuringGuildRaid)
			{
				// Days ahead to the configured weekday, 0 to 6. Example: setting 5, today 3, gives
				// 2. The setting is never cleared, so this repeats each week.
				var delay = (int)Settings.StartReoccuringGuildRaidDay - (int)now.DayOfWeek;
				if (delay < 0) delay += 7;
				var time = Settings.StartReoccuringGuildRaidTime;
				var raidTime = now.Date.AddDays(delay).Add(time);

				if (now.AddHours(12) >= raidTime)
				{
					if (now < raidTime)
					{
						return;
					}

					startRaid();

					return;
				}
			}

			var shouldStart = false;

			if (Settings.StartGuildFight1 && isShortlyAfter(Settings.StartGuildFightsTime1)) shouldStart = true;
			if (Settings.StartGuildFight2 && isShortlyAfter(Settings.StartGuildFightsTime2)) shouldStart = true;

			if (!shouldStart) return;

			// Non-empty favourites in random order; the loop stops after the first fight that
			// starts.
			var guildNames = Settings.GuildFightsFavoriteGuilds.Where(s => !string.IsNullOrEmpty(s)).OrderBy(_ => Random.Shared.Next()).ToList();
			var successful = false;

			foreach (var guildName in guildNames)
			{
				if (successful) break;

				var guild = Guild.GetOrFetchGuildByName(guildName, adx);

				if (guild == null) continue;

				guild.UpdateGuild(Account);

				if (guild.NextDefense >= DateTime.Now)
				{
					Info(string.Format(Properties.Resources.ErrGuildUnderAttack, guildName));

					continue;
				}

				var error = Guild.StartGuildFight(guild, adx);

				switch (error)
				{
					case StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK:
						Info(string.Format(Properties.Resources.ErrGuildUnderAttack, guildName));

						break;
					case StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE:
						Error(Properties.Resources.ErrGuildFightTooExpensive);

						break;
					case StartFightResult.ERR_GUILD_NOT_FOUND:
						// A guild the server cannot find is removed from the stored favourites.
						Settings.GuildFightsFavoriteGuilds = Settings.GuildFightsFavoriteGuilds.Where(a => a != guildName).ToArray();
						Warn(string.Format(Properties.Resources.ErrGuildNotFound, guildName));

						break;
					case StartFightResult.ERR_NO_PERMISSION:
						Warn(Properties.Resources.ErrGuildFightNoPermission);

						// Returns at once, so the closing "no fight started" warning is not
						// logged.
						return;
					case StartFightResult.Ok:
						successful = true;
						Info(string.Format(Properties.Resources.GuildAttackPlanned, guildName, Guild?.Name));

						break;
					default:
						Warn("Could not start guild fight");

						break;
				}
			}

			if (!successful) Warn(Properties.Resources.WarnNoGuildFightStarted);
		}
	}

	/// <summary>
	/// During the first day after joining, a manual call throws and an automatic one returns
	/// quietly. A poll refreshes state first, then attack and defense are joined independently,
	/// each only when its excuse method returns null.
	/// </summary>
	public void RegisterForGuildFights(bool automatic)
	{
		if (Guild == null) return;

		if (DateTime.Now <= adx.JoinedGuild.AddDays(1))
		{
			if (!automatic) throw new InvalidOperationException(Properties.Resources.Erstnach24Stunden);

			return;
		}

		if (!adx.IsStarted || !adx.IsLoggedIn) return;

		if (adx.Send(new PollCommand()).IsError) return;
		var doingAttackExcuse = GetAttackExcuse();

		if (doingAttackExcuse == null)
		{
			var response = adx.Send(new JoinAttackCommand());

			// This error string is logged as an error with the guild and time details; other
			// errors only warn.
			if (response.ErrorString == "group does not exist")
			{
				Error(
					$"Could not join guild attack for unknown reasons. Info: Current Guild: {Guild?.Name}, Attacked Guild: {Guild?.AttackedGuildID}, Time: {Guild?.NextFight}, Now: {DateTime.Now}");
			}
			else if (response.IsError)
			{
				Warn("Could not join guild attack: " + response.ErrorString);
			}
			else
			{
				var details = Guild.AttackedGuild == null
								  ? Guild.IsRaid
										? Guild.NextRaid.ToLocalizedString ( )
										: ""
								  : Guild.AttackedGuild.Name;

				Info ( string.Format ( Properties.Resources.Gildenkampfmeldung, Guild.NextFight.ToString ( System.Globalization.CultureInfo.InvariantCulture ), details ) );
			}
		}
		else Info(string.Format(Properties.Resources.GuildFightWaitDoneNoAttack, doingAttackExcuse));

		var doingDefenseExcuse = GetDefenseExcuse();

		if (doingDefenseExcuse == null)
		{
			var response = adx.Send(new JoinDefenseCommand());

			if (response.ErrorString == "group does not exist")
			{
				Error(
					$"Could not join guild defense for unknown reasons. Info: Current Guild: {Guild?.Name}, Attacking Guild: {Guild?.AttackingGuildID}, Time: {Guild?.NextDefense}, Now: {DateTime.Now}");
			}
			else if (response.IsError)
			{
				Warn("Could not join guild defense: " + response.ErrorString);
			}
			else if (Guild != null) Info(string.Format(Properties.Resources.Gildenverteidigungmeldung, Guild.NextDefense.ToString ( System.Globalization.CultureInfo.InvariantCulture ), Guild.AttackingGuild != null ? Guild.AttackingGuild.Name : ""));
		}
		else Info(string.Format(Properties.Resources.GuildFightWaitDoneNoDefense, doingDefenseExcuse));
	}

	/// <summary>
	/// Returns why the account should not join the attack, or null to join. The first failing check
	/// wins: no guild, no future fight, raid or attack disabled in settings, no target id, already
	/// joined.
	/// </summary>
	private string? GetAttackExcuse()
	{
		if ( Guild == null )
		{
			return "no guild";
		}

		if ( Guild.NextFight <= DateTime.Now )
		{
			return Properties.Resources.GuildFightErrorNotInFuture;
		}

		var isRaid = Guild.IsRaid;

		if ( isRaid && !Settings.GuildFightsRaid )
		{
			return Properties.Resources.GuildFightErrorRaidForbidden;
		}

		if ( !isRaid && !Settings.GuildFightsAttack )
		{
			return Properties.Resources.GuildFightErrorAttackForbidden;
		}

			var damageType = Guild.AttackedGuildID;

		if ( damageType <= 0 )
		{
			return string.Format ( Properties.Resources.GuildFightErrorUnknownGuildID, damageType );
		}

		if ( adx.AttackStatus is AttackState.Fight or AttackState.Both )
		{
			return Properties.Resources.GuildFightErrorAlreadyParticipating;
		}

		return null;
	}

	/// <summary>
	/// Same scheme as GetAttackExcuse for the defense, with a single settings switch and the
	/// attacking guild's id.
	/// </summary>
	private string? GetDefenseExcuse ( )
	{
		if ( Guild == null )
		{
			return "no guild";
		}

		if ( Guild.NextDefense <= DateTime.Now )
		{
			return Properties.Resources.GuildFightErrorNotInFuture;
		}

		if ( !Settings.GuildFightsDef )
		{
			return Properties.Resources.GuildFightErrorDefenseForbidden;
		}

		var damageType = Guild.AttackingGuildID;

		if ( damageType <= 0 )
		{
			return string.Format ( Properties.Resources.GuildFightErrorUnknownGuildID, damageType );
		}

		if ( adx.AttackStatus is AttackState.Defense or AttackState.Both )
		{
			return Properties.Resources.GuildFightErrorAlreadyParticipating;
		}

		return null;
	}

	public void DoHydraFights()
	{
		if ( !Settings.GuildHydra || Guild == null )
		{
			return;
		}

		if ( Guild.GuildPetID == 0 || adx.GuildRemainingPetBattles <= 0 )
		{
			return;
		}

		// A free battle is taken when its timer has passed, optionally only after quests; if it
		// fails, the midnight rush is skipped too.
		if ( adx.GuildNextFreePetBattle < DateTime.Now )
		{
			if ( !Settings.GuildHydraAfterQuests || IsAfterQuests ( ) )
			{
				if ( FightHydra ( false ).IsError )
				{
					return;
				}
			}
		}

		if ( Settings.GuildHydraRushBeforeMidnight )
		{
			var serverTime = adx.Server.CurrentTime;
			// Example: server time 20:30 gives 3 h 25 min to 23:55, so 3 runs. If the next free
			// battle comes after now + 25 minutes, that drops to 2. The remaining battles beyond
			// that count are fought with mushrooms.
			var timetomidnight = new TimeSpan(23, 55, 0) - serverTime.TimeOfDay;
			var possibleMidnightRuns = timetomidnight.Hours;
			if (DateTime.Now.AddMinutes(timetomidnight.Minutes) < adx.GuildNextFreePetBattle) possibleMidnightRuns--;
			var toSpare = adx.GuildRemainingPetBattles - possibleMidnightRuns;
			for (var i = toSpare; i > 0; i--)
			{
				var response = FightHydra(true);
				if (response.IsError) break;
			}
		}
	}

	/// <summary>
	/// Returns the response so callers can stop on an error; a successful fight's result is logged.
	/// </summary>
	public Response FightHydra ( bool useMushroom )
	{
		var response = adx.Send ( new AttackHydraCommand ( useMushroom ) );

		if ( response.IsError )
		{
			Warn ( "Could not attack pet hydra" );
		}
		else
		{
			var fr = response.FightResponse;

			if ( fr != null )
			{
				fr.LogPetHydra ( );
			}
		}

		return response;
	}

	/// <summary>
	/// True once adventures are finished, or regardless after 23:50 server time.
	/// </summary>
	private bool IsAfterQuests()
	{
		if (!adx.Tavern.HasFinishedAdventures())
		{
			var serverTime = adx.Server.CurrentTime;
			return serverTime.TimeOfDay > new TimeSpan(23, 50, 0);

		}
		return true;
	}
}
