/*
 * Turns a game server's raw reply into a key/value map and applies each known key to the account's
 * state. Values that belong only to this reply, such as another player, rankings or fight data,
 * are kept on the Response object instead. DecodeRawResponse splits "&"-separated "key:value"
 * pairs, trims key suffixes and maps JSON or HTML replies to synthetic error entries. The
 * constructor records and classifies any error, may report it, and then runs ApplyResponseData.
 * ApplyResponseData calls CheckedParsing for a fixed, ordered list of keys, so one failing parser
 * is logged without stopping the rest. Some parsers depend on that order, because they read state
 * set by keys handled earlier in the same reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorleLix.Api;

namespace TorleLix.Common
{
    /// <summary>
    /// Holds one decoded server reply together with the account and command it belongs to. Building
    /// it applies the reply's data straight away, so constructing a Response changes the account as
    /// a side effect.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// An empty string means success. IsError, IsSuccess and Error are all derived from this
        /// value.
        /// </summary>
        public string ErrorString { get; internal set; } = "";

        /// <summary>
        /// An error does not stop data parsing: ApplyResponseData runs after the error handling
        /// either way, so any data keys sent next to an error still update the account.
        /// </summary>
        public Response(Account acc, Dictionary<string, string> data, ICommand cmd)
        {
            Account = acc;
            Command = cmd;
            NewData = data;

            // The capitalised key wins when both are present. CreateErrorResponse writes "Error",
            // while DecodeRawResponse writes the lowercase "error" for its synthetic failures.
            var newError = data.GetValueOrDefault("Error") ?? data.GetValueOrDefault("error");
            if (!String.IsNullOrEmpty(newError))
            {
                ResponseType? respType = null;

                // The parser is tried first, and the two literal messages are only fallbacks. If
                // nothing matches, ErrorType stays null, but ErrorString is still set, so IsError
                // is true.
                if (ResponseTypeParser.FromErrMsg(newError) is { } newRespTypeError)
                    respType = newRespTypeError;
                else if (newError == "cryptoid not found")
                    respType = ResponseType.ERR_SESSION_ID_EXPIRED;
                else if (newError == "password security is outdated")
                    respType = ResponseType.ERR_PASS_SEC_OUT;

                ErrorString = newError;
                ErrorType = respType;

                // Login commands, "sessionid invalid" (which DecodeRawResponse produces for JSON
                // replies) and "Command has been disabled" are never reported. Reporting also
                // needs the global setting to be something other than NO. "server not available"
                // from an HTML reply is not excluded here, so it can be reported.
                bool shouldNotify = cmd is not LoginCommand
                    && cmd is not SFAccountCharLoginCommand
                    && newError != "sessionid invalid"
                    && newError != "Command has been disabled"
                    && GlobalSettings.Settings.SendErrorMessages != SendErrorMessage.NO;

                if (shouldNotify)
                    TorleLixApi.Errors.ReportServerError(Account, cmd, respType, newError);
            }

            // Runs after ErrorString and ErrorType are set, so parsers could read them, and it
            // runs whether or not the reply is an error.
            ApplyResponseData();
        }

        /// <summary>
        /// The decoded key/value map. The indexer, TryGetValue, ExtractList and the parsers that
        /// look up sibling keys all read from it.
        /// </summary>
        protected Dictionary<string, string> NewData { get; }

        /// <summary>
        /// Set only by the other player's character save. Potions, name, soldier advice, fortress
        /// info, equipment and group name are then added to it by keys parsed later in
        /// ApplyResponseData.
        /// </summary>
        public OtherPlayer? OtherPlayer { get; private set; }
        public List<OtherPlayer>? OtherPlayerHoF { get; private set; }
        public DiceReward? DiceReward { get; private set; }
        /// <summary>
        /// Both gamble keys write here. The coin value is parsed after the gold value, so if both
        /// are sent the coin result is kept.
        /// </summary>
        public bool? WonGamble { get; private set; }
        public string? ViewMail { get; private set; }
        public int? GemMineResult { get; private set; }
        /// <summary>
        /// Filled from the "Arenarank" key by ParseArenaRank. The "underworldrank" key goes to
        /// Account.Underworld.Rank instead.
        /// </summary>
        public int? UnderworldRank { get; private set; }
        /// <summary>
        /// Stays null unless the reply holds "fightresult" and also at least one "fight" entry and
        /// one "fightheader" entry.
        /// </summary>
        public FightResponse? FightResponse { get; private set; }
        public List<GuildData>? HofGuilds { get; private set; }

        public Account Account { get; protected set; }
        public ICommand Command { get; protected set; }
        public ResponseType? ErrorType { get; internal set; }
        /// <summary>
        /// Set from the "timestamp" key through a Unix-to-UTC conversion, so its value is in UTC.
        /// </summary>
        public DateTime? ServerTime { get; protected set; }

        public bool IsError => !String.IsNullOrEmpty(ErrorString);
        public bool IsSuccess => !IsError;
        public string? Error => IsError ? ErrorString : null;

        /// <summary>
        /// Returns null for a missing key instead of throwing, unlike indexing NewData directly.
        /// </summary>
        public string? this[string key] =>
            NewData.TryGetValue(key, out var value) ? value : null;

        public bool TryGetValue(string key, out string value) =>
            NewData.TryGetValue(key, out value);

        /// <summary>
        /// Routes the message through the normal constructor, so it is classified and may be
        /// reported like a server error. No other keys exist, so no account state changes.
        /// </summary>
        public static Response CreateErrorResponse(Account acc, string message, ICommand cmd) => 
            new(acc, new(){{"Error", message}}, cmd);

        /// <summary>
        /// No error key and no data, so IsSuccess is true and ApplyResponseData has nothing to
        /// apply.
        /// </summary>
        public static Response Empty(Account acc, ICommand cmd) => 
            new(acc, new(), cmd);

        /// <summary>
        /// Each key is looked up as written, including the capitalised "Ranklistplayer",
        /// "Arenarank" and "fortressGroupPrice". The handlers for friend status, VIP status, dragon
        /// gold bonus and calendar reward are empty, so those keys have no effect.
        /// </summary>
        private void ApplyResponseData()
        {
            CheckedParsing("login count", ParseLoginCount);
            CheckedParsing("timestamp", ParseTimestamp);
            CheckedParsing("wagesperhour", ParseWagesPerHour);
            CheckedParsing("toilettfull", ParseToiletFull);
            CheckedParsing("toiletstate", ParseToiletState);
            CheckedParsing("cryptoid", ParseCryptoId);
            CheckedParsing("skipallow", ParseSkipAllow);
            CheckedParsing("ownplayername", ParseOwnPlayerName);
            CheckedParsing("usersettings", ParseUserSettings);
            CheckedParsing("owndescription", ParseOwnDescription);
            // The six expedition keys go to the same Expeditions object one after another, in the
            // order listed.
            CheckedParsing("expeditionevent", Account.Tavern.Expeditions.updateTimes);
            CheckedParsing("expeditions", Account.Tavern.Expeditions.updateAvailable);
            CheckedParsing("expeditioncrossroad", Account.Tavern.Expeditions.updateCrossRoad);
            CheckedParsing("expeditionstate", Account.Tavern.Expeditions.updateState);
            CheckedParsing("expeditionmonster", Account.Tavern.Expeditions.updateMonster);
            CheckedParsing("expeditionhalftime", Account.Tavern.Expeditions.updateHalfTime);
            CheckedParsing("oktoberfest", ParseOktoberfest);
            CheckedParsing("events", ParseEvents);
            // The own character save is applied before "scrapbook", and ParseScrapbook checks
            // Account.Level.
            CheckedParsing("ownplayersavecharacter", ParseOwnPlayerSaveCharacter);
            CheckedParsing("resources", ParseResources);
            CheckedParsing("scrapbook", ParseScrapbook);
            CheckedParsing("ownplayersavepotions", ParseOwnPotions);
            CheckedParsing("characterstatus", ParseCharacterStatus);
            CheckedParsing("arcanetoilet", ParseArcaneToilet);
            CheckedParsing("adventure", ParseAdventure);
            CheckedParsing("questofferitems", ParseQuestOfferItems);
            CheckedParsing("arena", ParseArena);
            CheckedParsing("charactergroup", ParseCharacterGroup);
            CheckedParsing("dice", ParseDice);
            CheckedParsing("fortress", ParseFortress);
            CheckedParsing("fortressstorage", ParseFortressStorage);
            CheckedParsing("fortressunits", ParseFortressUnits);
            CheckedParsing("wheelsactive", ParseWheelsActive);
            CheckedParsing("wheelsconfig", ParseWheelsConfig);
            CheckedParsing("witchshop", ParseWitchShop);
            // The other player's character save has to come first, because the potion, name,
            // advice, fortress, equipment and group-name parsers below only act when OtherPlayer
            // is already set.
            CheckedParsing("otherplayersavecharacter", ParseOtherPlayerSaveCharacter);
            CheckedParsing("otherplayersavepotions", ParseOtherPlayerPotions);
            CheckedParsing("otherplayername", ParseOtherPlayerName);
            CheckedParsing("soldieradvice", ParseSoldierAdvice);
            CheckedParsing("otherplayerfriendstatus", friendStatus => { });
            CheckedParsing("otherplayerfortressinfo", ParseOtherPlayerFortressInfo);
            CheckedParsing("otherplayersaveequipment", ParseOtherPlayerEquipment);
            CheckedParsing("othergroupname", ParseOtherGroupName);
            CheckedParsing("vipstatus", vip => { });
            CheckedParsing("webshopid", ParseWebshopId);
            CheckedParsing("ownplayersaveequipment", ParseOwnPlayerEquipment);
            CheckedParsing("storeitemsfidget", ParseCharmStore);
            CheckedParsing("storeitemsshakes", ParseWeaponStore);
            CheckedParsing("backpack", ParseBackpack);
            // "owntower" creates Account.Companions when it is missing. "companionequipment"
            // returns early without companions, so it has to run after this key.
            CheckedParsing("owntower", ParseOwnTower);
            CheckedParsing("companionequipment", ParseCompanionEquipment);
            CheckedParsing("pendingrewards", Account.Mailbox.updateRewardMails);
            CheckedParsing("ownpetsstats", Account.PetCollection.UpdatePetStats);
            CheckedParsing("ownpets", Account.PetCollection.UpdateOwnPets);
            // Reads owngroupname, owngrouprank, owngroupmember, owngrouppotion, groupskillprice
            // and owngroupdescription itself, so those keys have no entry of their own in this
            // list.
            CheckedParsing("owngroupsave", ParseOwnGroupSave);
            CheckedParsing("chatwhisper", ParseChatWhisper);
            CheckedParsing("chathistory", ParseChatHistory);
            CheckedParsing("othergroup", ParseOtherGroup);
            CheckedParsing("Ranklistplayer", ParseRanklistPlayer);
            CheckedParsing("Arenarank", ParseArenaRank);
            CheckedParsing("unitprice", Account.Fortress.UpdateUnitPrice);
            CheckedParsing("upgradeprice", Account.Fortress.UpdateUnitUpgradePrice);
            CheckedParsing("unitlevel", Account.Fortress.UpdateUnitLevels);
            CheckedParsing("fortressprice", Account.Fortress.UpdateBuildingPrices);
            CheckedParsing("fortressGroupPrice", Account.Fortress.UpdateGroupBonusPrices);
            CheckedParsing("underworldupgradeprice", Account.Underworld.UpdateUnitUpgradePrice);
            CheckedParsing("underworldprice", Account.Underworld.UpdateBuildingUpgradePrice);
            CheckedParsing("underworldrank", ParseUnderworldRank);
            CheckedParsing("gemstonebackpackslot", ParseGemstoneBackpackSlot);
            CheckedParsing("ranklistgroup", ParseRanklistGroup);
            CheckedParsing("messagelist", Account.Mailbox.updateMessageList);
            CheckedParsing("combatloglist", Account.Mailbox.updateCombatLog);
            CheckedParsing("gamblegoldvalue", ParseGambleGoldValue);
            CheckedParsing("gamblecoinvalue", ParseGambleCoinValue);
            CheckedParsing("messagetext", ParseMessageText);
            CheckedParsing("workreward", ParseWorkReward);
            CheckedParsing("dragongoldbonus", a => { });
            CheckedParsing("sfhomeid", ParseSfHomeId);
            CheckedParsing("dummieequipment", ParseDummyEquipment);
            CheckedParsing("wheelresult", ParseWheelResult);
            CheckedParsing("dailyreward", ParseDailyReward);
            CheckedParsing("idle", Account.IdleGame.Update);
            CheckedParsing("calenderreward", a => { });
            CheckedParsing("calenderinfo", ParseCalendarInfo);
            CheckedParsing("adventscalendar", ParseAdventCalendar);
            CheckedParsing("dailytaskrewardpreview", ParseDailyTaskRewards);
            CheckedParsing("eventtaskrewardpreview", ParseEventTaskRewards);
            CheckedParsing("eventtasklist", ParseEventTaskList);
            CheckedParsing("dailytasklist", ParseDailyTaskList);
            CheckedParsing("eventtaskinfo", ParseEventTaskInfo);
            CheckedParsing("dicestatus", Account.DiceGame.Update);
            CheckedParsing("dicereward", ParseDiceReward);
            CheckedParsing("achievement", Account.Achievements.Update);
            CheckedParsing("gtsave", Account.Hellevator.updateGtsave);
            CheckedParsing("gttime", Account.Hellevator.updateGttime);
            CheckedParsing("gtbracketlist", Account.Hellevator.updateGtbracket);
            CheckedParsing("eventstatus", ParseEventStatus);
            CheckedParsing("wbcharacter", Account.WorldBoss.UpdateWbCharacter);
            CheckedParsing("wbtower", Account.WorldBoss.UpdateWbTower);
            CheckedParsing("wbupgradestore", Account.WorldBoss.UpdateWbUpgradeStore);
            CheckedParsing("wbammostore", Account.WorldBoss.UpdateWbAmmoStore);
            CheckedParsing("wbammo", Account.WorldBoss.UpdateWbAmmo);
            CheckedParsing("wbupgrade", Account.WorldBoss.UpdateWbUpgrade);
            CheckedParsing("wbrankinginternationalmax", ParseWbRankingInternationalMax);
            CheckedParsing("wbrankingworldmax", ParseWbRankingWorldMax);
            CheckedParsing("wbrankingfightermax", ParseWbRankingFighterMax);
            CheckedParsing("wbdailychests", Account.WorldBoss.UpdateDailyChests);
            CheckedParsing("iadungeontime", ParseLegendaryDungeonTime);
            CheckedParsing("iadungeonstatstotal", Account.LegendaryDungeon.UpdateStatsTotal);
            CheckedParsing("iadungeonstats", Account.LegendaryDungeon.UpdateStats);
            // "iadungeon" clears pending items unless "iapendingitems" is present, and that key is
            // then applied on the next line.
            CheckedParsing("iadungeon", ParseLegendaryDungeon);
            CheckedParsing("iapendingitems", ParseLegendaryDungeonPendingItems);
            CheckedParsing("iamerchant", Account.LegendaryDungeon.UpdateMerchant);
            CheckedParsing("iadungeon20cost", Account.LegendaryDungeon.UpdateHealCost);
            CheckedParsing("iadungeonsoulstones", Account.LegendaryDungeon.UpdateSoulStones);
            CheckedParsing("unlockfeature", ParseUnlockFeature);
            CheckedParsing("dungeonprogresslight", ParseDungeonProgressLight);
            CheckedParsing("dungeonprogressshadow", ParseDungeonProgressShadow);
            CheckedParsing("dungeonprogressclass", ParseDungeonProgressClass);
            CheckedParsing("portalprogress", ParsePortalProgress);
            CheckedParsing("classportalprogress", ParseClassPortalProgress);
            CheckedParsing("smith", Account.Blacksmith.UpdateFromSmith);
            // Last in the list. It also reads the "fight…" and "fightheader…" keys through
            // ExtractList.
            CheckedParsing("fightresult", ParseFightResult);
        }

        /// <summary>
        /// A present key is passed to parseFunc even when its value is empty. An exception is
        /// logged with the key name and swallowed, so later keys still run. nonFunc runs only when
        /// the key is absent, and its failures are logged the same way.
        /// </summary>
        private void CheckedParsing(string respKey, Action<string> parseFunc, Action? nonFunc = null)
        {
            if (NewData.TryGetValue(respKey, out var data))
            {
                try
                {
                    parseFunc(data);
                }
                catch (Exception ex)
                {
                    Account.Log.writeLog($"Could not parse response key {respKey}", LogWeight.Error, LogSource.Core, ex)?.send();
                }
            }
            else if (nonFunc != null)
            {
                try
                {
                    nonFunc();
                }
                catch (Exception ex)
                {
                    Account.Log.writeLog($"Error handling the missing case for {respKey}", LogWeight.Error, LogSource.Core, ex)?.send();
                }
            }
        }

        /// <summary>
        /// Needs offset+3 to be a valid index, so for example offset 3 needs at least 7 entries.
        /// Type and size both come from data[offset], and the expiry from data[offset+3]. An expiry
        /// that is missing, unparsable or not positive leaves DateTime.MinValue, and a potion of
        /// type None gives null.
        /// </summary>
        private Potion? ParsePotionFromData(int offset, List<string> data)
        {
            if(data == null || offset >= data.Count || offset + 3 >= data.Count)
                return null;

            var type = Potion.GetPotionType(data[offset]);
            var size = Potion.GetPotionSize(data[offset]);
            DateTime expDate = DateTime.MinValue;
            if(long.TryParse(data[offset + 3], out long ls) && ls > 0)
                expDate = Account.Server.GetLocalTime(ls);

            var potion = new Potion(type, size, expDate);
            if (potion.PotionType == PotionType.None)
                return null;
            return potion;

        }

        /// <summary>
        /// Pairs fights[i] with fightheaders[i], so entries beyond the shorter list are ignored. In
        /// companion mode, each fight after the first starts the foe's life at the previous fight's
        /// last FoeNewLife, so damage carries over between the chained fights.
        /// </summary>
        private FightRound[] GetFightRoundsFromFightList(List<string> fights, List<string> fightheaders, bool withCompanions)
        {
            List<FightRound> rounds = new();
            for (int i = 0; i < Math.Min(fights.Count, fightheaders.Count); i++)
            {
                long? lastFoeLife = withCompanions && rounds.Count > 0 ? rounds.Last().FoeNewLife : null;
                string fight = fights[i];
                string head = fightheaders[i];
                List<FightRound> res = GetFightRoundsFromFightString(fight, head, lastFoeLife, withCompanions);
                rounds.AddRange(res);
            }
            return rounds.ToArray();
        }

        /// <summary>
        /// The header is '/'-separated. For each fighter, the id sits one field before the name and
        /// the life two fields after it. The sides swap when the right name is the account, or when
        /// the account has a guild, the left name is not the account, and the right name is a guild
        /// member. For example, if the account's name is at field 53, its id is then read from 52
        /// and its life from 55.
        /// </summary>
        private List<FightRound> GetFightRoundsFromFightString(string fightS, string startValues, long?customFoeStartLife, bool withCompanions)
        {
            string[] data = startValues.Split('/');
            int leftNameIdx = 6;
            int rightNameIdx = 53;
            if (data[rightNameIdx] == Account.Name /*right is you*/ || ((Account.Guild != null) && (data[leftNameIdx] != Account.Name) && Account.Guild.Member.Any(m=>data[rightNameIdx] ==  m.Name))) // Making sure that Account(log in) is on first position
            {
                int helper = rightNameIdx;
                rightNameIdx = leftNameIdx; // left user
                leftNameIdx = helper;
            }
            // Any bad index or number inside makes this one fight produce no rounds instead of
            // failing the whole fight list.
            try
            {
                long rightPlayerLife = data[rightNameIdx + 2].ConvertToInt64(0, true);
                string rightFighterName = data[rightNameIdx];
                string leftFighterName = data[leftNameIdx];
                long leftFighterLife = data[leftNameIdx + 2].ConvertToInt64(0, true);
                string leftPlayerId = data[leftNameIdx - 1];
                long leftPlayerStartLife = Convert.ToInt64(data.GetValue(leftNameIdx + 2));
                
                // In companion mode the caller's carried-over life replaces the header's foe life.
                long foeStartLife = customFoeStartLife ?? Convert.ToInt64(data.GetValue(rightNameIdx + 2));
                FightRound round = new FightRound()
                {
                    FoeStartLife = foeStartLife,
                    FoeNewLife = foeStartLife,
                    YourStartLife = leftPlayerStartLife,
                    YourNewLife = leftPlayerStartLife,
                };

                List<FightRound> Rounds = new List<FightRound>();
                string[] fights = fightS.Split('/');

                // Each action takes 9 fields: field 0 is the attacker id, field 3 the damage type
                // and field 6 the new life of the side that was hit. An incomplete trailing group
                // is skipped. For example, with 20 fields, i takes the values 0 and 9, and stops
                // at 18 because 26 ≥ 20, which gives 2 rounds.
                for (int i = 0; i + 8 < fights.Length; i += 9)
                {
                    round.FoeName = rightFighterName;
                    round.FoeHealth = rightPlayerLife;
                    round.YourName = leftFighterName;
                    round.YourHealth = leftFighterLife;

                    // A value that does not parse, or is not a defined DamageType, becomes None
                    // instead of throwing.
                    DamageType damageType = int.TryParse(fights[i + 3], out int dt) && Enum.IsDefined(typeof(DamageType), dt) 
                        ? (DamageType)dt 
                        : DamageType.None;
                    long newLifeFoe = long.Parse(fights[i + 6]);
                    // When the left player attacked, the foe is the one hit, so field 6 updates
                    // FoeNewLife. Otherwise it updates YourNewLife.
                    if (fights[i] == leftPlayerId)
                    {
                        round.YourDamage = damageType;
                        round.FoeNewLife = newLifeFoe;
                    }
                    else
                    {
                        round.FoeDamage = damageType;
                        round.YourNewLife = newLifeFoe;
                    }
                    Rounds.Add(round);
                    // Only the first round of each fight string gets FoeStartLife and
                    // YourStartLife. Later rounds carry forward both current lives, so each round
                    // changes only the side that was hit.
                    round = new FightRound()
                    {
                        // Needs to be set so it will add a new round when we change who takes damage
                        FoeNewLife = Rounds.Last().FoeNewLife,
                        YourNewLife = Rounds.Last().YourNewLife,

                        FoeName = rightFighterName,
                        FoeHealth = rightPlayerLife,
                        YourName = leftFighterName,
                        YourHealth = leftFighterLife
                    };
                }
                return Rounds;
            }
            catch (Exception)
            {
                return new List<FightRound>();
            }
        }

        /// <summary>
        /// An exact key wins and gives a single-element list. Otherwise it collects headerName1,
        /// headerName2 and so on until the first missing number. For example, with fight1, fight2
        /// and fight4 it returns two entries and ignores fight4. The result is false only when
        /// nothing was found.
        /// </summary>
        private bool ExtractList(string headerName, out List<string> res)
        {
            res = new List<string>();

            if (NewData.TryGetValue(headerName, out var initial))
            {
                res.Add(initial);
                return true;
            }

            for (int i = 1; NewData.TryGetValue(headerName + i, out var data); i++)
                res.Add(data);

            return res.Count > 0;
        }

        /// <summary>
        /// Turns the raw reply text into the map the constructor expects. Replies that are not
        /// key/value data become a map holding only an "error" entry.
        /// </summary>
        public static Dictionary<string, string> DecodeRawResponse(string data, Account acc)
        {
            // A JSON body starting with {"success" is mapped to "sessionid invalid". The
            // constructor does not report that message.
            if (data.StartsWith("{\"success\""))
            {
                acc.Log.writeLog($"Handled unexpected sso game server respones => {data}", LogWeight.Trace, LogSource.RequestResponse);
                return new Dictionary<string, string>() { { "error", "sessionid invalid" } };
            }

            // Any HTML page, after leading whitespace, becomes "server not available". The two
            // gateway texts only change the warning that is logged.
            if (data.TrimStart().StartsWith("<html>"))
            {
                string info = data switch
                {
                    _ when data.Contains("504 Gateway Time-out") => "Server gateway timed out",
                    _ when data.Contains("502 Bad Gateway") => "Server gateway error",
                    _ => "Received an invalid server response"
                };

                acc.Log.Warn(info, LogSource.RequestResponse);

                return new Dictionary<string, string>() { { "error", "server not available" } };
            }

            // Empty segments between '&' are dropped. Each segment splits at the first ':' only,
            // so values may contain further colons.
            var dataSplit = data.Split('&', StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> responseData = new Dictionary<string, string>();
            foreach (string s in dataSplit)
            {
                var keyAndValue = s.Split(":", 2);

                if (keyAndValue.Length != 2)
                {
                    // A bare "success" or "Success" is kept as a key with an empty value. Any
                    // other segment without ':' is logged and skipped.
                    if (s == "success" || s == "Success")
                        keyAndValue = [s, ""];
                    else
                    {
                        acc.Log.Warn($"Invalid response values: {s}", LogSource.RequestResponse);
                        continue;
                    }
                }

                var (keyOri, value) = (keyAndValue[0], keyAndValue[1]);

                var key = keyOri;
                // The key is cut at the first '(' or '.', so "abc(3)" and "abc.x" both become
                // "abc". The cut needs a position above 0, so a key that starts with either
                // character is kept whole.
                var endOfString = key.IndexOfAny(['(', '.']);
                if (endOfString > 0)
                    key = key[..endOfString];

                // Blank keys are dropped. For a repeated key the first value is kept, and a
                // different later value is only logged at trace level.
                if (!String.IsNullOrWhiteSpace(key) && !responseData.TryAdd(key, value))
                {
                    var oldVal = responseData[key];
                    if (value != oldVal)
                        acc.Log.writeLog($"Got two values for the same key: {keyAndValue[0]} =>\r\nValue 1: '{oldVal}'\r\nValue 2: '{value}'", LogWeight.Trace, LogSource.RequestResponse);
                }
            }
            return responseData;
        }

        /// <summary>
        /// int.Parse throws on bad input, and CheckedParsing logs it.
        /// </summary>
        void ParseLoginCount(string loginCount) => Account.Settings.LoginCount = int.Parse(loginCount);
        void ParseTimestamp(string timestamp) => this.ServerTime = SFTools.TimeReturnUnix2DateUtc(long.Parse(timestamp));
        /// <summary>
        /// The value is sent in hundredths: 12345 becomes 123.45.
        /// </summary>
        void ParseWagesPerHour(string wagesperhour) => Account.WagesPerHour = long.Parse(wagesperhour) / 100.0;
		/// <summary>
		/// Only the value 1 sets the used date, to the server's current date. Any other number
		/// leaves the date unchanged.
		/// </summary>
		void ParseToiletFull(string toilettfull) {
            if (int.Parse(toilettfull) == 1)
                Account.Toilet.UsedDate = Account.Server.CurrentTime.Date;
        }
        void ParseToiletState(string toiletstate) => Account.Toilet.UpdateSacrifices(toiletstate);
        /// <summary>
        /// Every '|' is removed before storing, and a settings-file save is requested so the new ID
        /// is written to disk.
        /// </summary>
        void ParseCryptoId(string cryptoid)
        {
            Account.Settings.tempCryptoID = cryptoid.Replace("|", "");
            IniFile.Instance.RequestSave();
        }
        void ParseSkipAllow(string skipallow) => Account.Tavern.IsHappyHour = int.Parse(skipallow) != 0;
        void ParseOwnPlayerName(string ownplayername) => Account.Name = ownplayername;
        /// <summary>
        /// The fifth '/'-separated field picks the preference: "a" means Expedition, and "0" or "b"
        /// means Quest. With fewer than five fields, or any other value, an error is logged and the
        /// current preference is kept.
        /// </summary>
        void ParseUserSettings(string usersettings)
        {
            string[] settings = usersettings.Split('/');
            string s5 = settings.Length > 4 ? settings[4] : null;

            if (s5 == "a")
                Account.Tavern.PreferredAdventure = AdventureType.Expedition;
            else if (s5 == "0" || s5 == "b")
                Account.Tavern.PreferredAdventure = AdventureType.Quest;
            else
                Account.Log.writeLog("Weird expedition/quest setting: " + s5, LogWeight.Error, LogSource.RequestResponse);
        }
        void ParseOwnDescription(string owndescription) => Account.Description = owndescription.GetSFDecString();
        void ParseOktoberfest(string oktoberfest) => Account.Event = EventNamed.Oktoberfest;
        /// <summary>
        /// Only the second list entry is used. A list with fewer than two entries throws, and
        /// CheckedParsing logs it.
        /// </summary>
        void ParseEvents(string events)
        {
            List<string> val = SFTools.MakeList(events);
            Account.EventEffects = EventUtils.ParseSubEvents(val[1], Account);
        }
        void ParseOwnPlayerSaveCharacter(string ownSave)
        {
            long[] val = SFTools.MakeLongList(ownSave);
            Account.updateFromCharacterSave(val);
        }
        void ParseResources(string res) => Account.updateResources(res, this.Command);
        /// <summary>
        /// Below level 10 the data is ignored. Otherwise the scrapbook is created on first use and
        /// marked as existing before it is updated.
        /// </summary>
        void ParseScrapbook(string scrapbook)
        {
            if (Account.Level < 10)
                return;
            Account.Album ??= new Scrapbook(Account);
            Account.Album.Exists = true;
            Account.Album.UpdateScrapbook(scrapbook);
        }
        /// <summary>
        /// Each call reads data[offset] and data[offset+3], so types sit at entries 1–3 and their
        /// expiries at 4–6. A call returns null when its entries are missing.
        /// </summary>
        void ParseOwnPotions(string potions)
        {
            List<string> val = SFTools.MakeList(potions);
            Account.Potion1 = ParsePotionFromData(1, val);
            Account.Potion2 = ParsePotionFromData(2, val);
            Account.Potion3 = ParsePotionFromData(3, val);
        }
        void ParseCharacterStatus(string status)
        {
            long[] val = SFTools.MakeLongList(status);
            Account.updateFromCharacterStatus(val);
        }
        void ParseArcaneToilet(string toilet)
        {
            int[] val = SFTools.MakeIntList(toilet);
            Account.Toilet.UpdateFromArcaneToilet(val.ToList());
        }
        void ParseAdventure(string adventure) => Account.Tavern.UpdateFromAdventure(SFTools.MakeLongList(adventure));

		/// <summary>
		/// Each quest's item takes 19 fields, starting at 19 times its index: quest 2 starts at
		/// field 38. A parsed item with Position None is stored as null, and null quest slots are
		/// skipped.
		/// </summary>
		void ParseQuestOfferItems(string items)
        {
            List<string> val = SFTools.MakeList(items);
            foreach (var (i, quest) in Account.Tavern.Quests.Index())
            {
                const int ItemSize = 19;
                int start = ItemSize * i;
                if (quest != null)
                    quest.Item = Item.parseItem(val, start, (Item?)null);
                if (quest?.Item?.Position == ItemType.None)
                    quest.Item = null;
            }
        }
        void ParseArena(string arena) => Account.updateFromArena(SFTools.MakeList(arena));
        void ParseCharacterGroup(string charGroup) => Account.updateFromCharacterGroup(SFTools.MakeLongList(charGroup));
        void ParseDice(string dice) => Account.updateFromDice(SFTools.MakeLongList(dice));
        void ParseFortress(string fortress) => Account.Fortress.UpdateFromFortressData(SFTools.MakeLongList(fortress));
        void ParseFortressStorage(string storage) => Account.Fortress.UpdateStorage(SFTools.MakeLongList(storage));
        void ParseFortressUnits(string units) => Account.Fortress.UpdateUnits(SFTools.MakeLongList(units));
        void ParseWheelsActive(string wheels) => Account.WheelOfFortune.UpdateActive(SFTools.MakeLongList(wheels));
        void ParseWheelsConfig(string config) => Account.WheelOfFortune.UpdateConfig(SFTools.MakeLongList(config));
        void ParseWitchShop(string witchData) => Account.Server.Witch.UpdateFromWitchshop(SFTools.MakeLongList(witchData), Account);
		/// <summary>
		/// An unparsable save returns null and keeps any earlier OtherPlayer, so later keys may
		/// update that earlier player.
		/// </summary>
		void ParseOtherPlayerSaveCharacter(string otherChar)
        {
            var newPlayer = OtherPlayer.FromCharacterSave(otherChar, Account);
            if (newPlayer != null)
                OtherPlayer = newPlayer;
        }
        /// <summary>
        /// Does nothing unless the character save in the same reply set OtherPlayer. Potion offsets
        /// are read the same way as for the own potions.
        /// </summary>
        void ParseOtherPlayerPotions(string otherPotions)
        {
            List<string> val = SFTools.MakeList(otherPotions);
            if (this.OtherPlayer != null)
            {
                this.OtherPlayer.Potion1 = ParsePotionFromData(1, val);
                this.OtherPlayer.Potion2 = ParsePotionFromData(2, val);
                this.OtherPlayer.Potion3 = ParsePotionFromData(3, val);
            }
        }
        void ParseOtherPlayerName(string otherName)
        {
            if(this.OtherPlayer is {} op)
                op.Name = otherName;
        }
        void ParseSoldierAdvice(string soldieradvice)
        {
            if(this.OtherPlayer is {} op)
                op.SoldierAdvice = int.Parse(soldieradvice);
        }
        void ParseOtherPlayerFortressInfo(string fortressInfo) => OtherPlayer?.UpdateFromFortressInfo(fortressInfo);

		/// <summary>
		/// Ten items of 19 fields each, so item i starts at field 19·i.
		/// </summary>
		void ParseOtherPlayerEquipment(string otherplayersaveequipment)
        {
            List<string> val = SFTools.MakeList(otherplayersaveequipment);

            if (OtherPlayer == null)
                return;

            var equips = Enumerable.Range(0, 10).Select(i=> Item.parseItem(val, i * 19, (Item)null)).ToArray();
            this.OtherPlayer.Equipment.Update(equips);
        }
        void ParseOtherGroupName(string ogn)
        {
            if(this.OtherPlayer is {} op)
                op.GuildName = ogn;
        }
        void ParseWebshopId(string webshopId)
        {
            // The coupon host takes the web shop id, as the server sends it, as the payment string.
            Account.PaymentString = webshopId;
            // Only an id with exactly one "$r" separator sets WebShopID, from the part after it.
            // Otherwise WebShopID keeps its old value, and a part that is not a number throws.
            string[] array = webshopId.Split("$r");
            if (array is { Length: 2 })
            {
                string webShopId = array[1];
                Account.WebShopID = long.Parse(webShopId);
            }
        }
        /// <summary>
        /// Server slot i maps to ItemEquipPos i+1. An empty or None item clears the account's slot,
        /// and a differing item is equipped, typed as Shield when it is in the shield slot. A
        /// single notification is raised after the loop, and only if some slot changed.
        /// </summary>
        void ParseOwnPlayerEquipment(string items)
        {
            List<string> val = SFTools.MakeList(items);
            var items2 = Enumerable.Range(0, 10).Select(i => Item.parseItem(val, i * 19, (Item)null)).ToArray();
            var eq = Account.Equipment;
            
            bool changedEquipment = false;
            
            for (int i = 0; i < items2.Length; i++)
            {
                var fromServer = items2[i];

                ItemEquipPos invPos = (ItemEquipPos)(i + 1);
                var fromAcc = eq[invPos];
                
                if (fromServer is null || fromServer.Position is ItemType.None)
                {
                    if (fromAcc is not null)
                    {
                        eq[invPos] = null;
                        changedEquipment = true;
                    }
                    continue;
                }

                if (!fromServer.Equals(fromAcc, true))
                {
                    ItemEvaluator.EquipItem(Account, fromServer, invPos == ItemEquipPos.Shield ? ItemType.Shield : fromServer.Position);
                    changedEquipment = true;
                }
            }

            if (changedEquipment)
                Account.NotifyPropertyChanged("");
        }
        /// <summary>
        /// The store is created from the first list it receives, and the shop data is updated on
        /// every call.
        /// </summary>
        void ParseCharmStore(string items)
        {
            List<string> val = SFTools.MakeList(items);
            Account.CharmStore ??= new(Account, val);
            Account.CharmStore?.UpdateShopData(val);
        }
        void ParseWeaponStore(string items)
        {
            List<string> val = SFTools.MakeList(items);
            Account.WeaponStore ??= new(Account, val);
            Account.WeaponStore?.UpdateShopData(val);
        }
        /// <summary>
        /// Bag.Update reports whether anything changed, and only then is a change notification
        /// raised.
        /// </summary>
        void ParseBackpack(string bp)
        {
            if (Account.Bag.Update(bp))
                Account.NotifyPropertyChanged("");
        }
        /// <summary>
        /// Companions are created once, one for each CompanionClass. After that each call only
        /// updates them. The full tower list is then passed on to the underworld.
        /// </summary>
        void ParseOwnTower(string owntower)
        {
            var tower = SFTools.MakeList(owntower);

            if (Account.Companions is null)
            {
                Account.Companions = new EnumMap<CompanionClass, Companion>();
                foreach (var companionClass in Enum.GetValues<CompanionClass>())
                    Account.Companions[companionClass] = new Companion(Account, companionClass.AsClassType());
            }
            
            foreach (var companionClass in Enum.GetValues<CompanionClass>())
            {
                var i = (int)companionClass;
                var companion = Account.Companions[companionClass];
                // Each companion's block is 148 fields long, starting at field 3: level at offset,
                // base attributes at offset+4 to +8, bonus attributes at +9 to +13.
                var offset = 3 + 148 * i;

                companion.Level = Convert.ToInt32(tower[offset]);

                // Base damage from level, for example level 100: 100·1.4005−13 = 127.05, rounded
                // to 127. Min is then floor(127/1.5) = 84, and max is floor(254/1.5) = 169.
                companion.MinDamageBase = (int)Math.Floor(Math.Round((double)companion.Level * 1.4005 - 13.0) / 1.5);
                companion.MaxDamageBase = (int)Math.Floor(Math.Round((double)companion.Level * 1.4005 - 13.0) * 2.0 / 1.5);

                companion.BaseAttributes[Skilltype.Strength] = int.Parse(tower[offset + 4]);
                companion.BaseAttributes[Skilltype.Dexterity] = int.Parse(tower[offset + 5]);
                companion.BaseAttributes[Skilltype.Intelligence] = int.Parse(tower[offset + 6]);
                companion.BaseAttributes[Skilltype.Endurance] = int.Parse(tower[offset + 7]);
                companion.BaseAttributes[Skilltype.Luck] = int.Parse(tower[offset + 8]);

                companion.BonusAttributes[Skilltype.Strength] = int.Parse(tower[offset + 9]);
                companion.BonusAttributes[Skilltype.Dexterity] = int.Parse(tower[offset + 10]);
                companion.BonusAttributes[Skilltype.Intelligence] = int.Parse(tower[offset + 11]);
                companion.BonusAttributes[Skilltype.Endurance] = int.Parse(tower[offset + 12]);
                companion.BonusAttributes[Skilltype.Luck] = int.Parse(tower[offset + 13]);
            }

            Account.Underworld.UpdateTowerResponse(tower);
        }
        /// <summary>
        /// Companion k's ten items start at field 190·k + 19·i. Items that differ from what is
        /// equipped get equipped. Then every ItemType position that no parsed item occupies is
        /// deleted from that companion, so slots the server sends empty end up cleared.
        /// </summary>
        void ParseCompanionEquipment(string companionequipment)
        {
            if(Account.Companions is null) return;
            var items = SFTools.MakeList(companionequipment);

            foreach (var companionClass in Enum.GetValues<CompanionClass>())
			{
                var battleOffset = (int)companionClass;
                var companion = Account.Companions[companionClass];
				var equipment = new List<Item>();

                for (int i = 0; i < 10; i++) // 10 = equipment slots
                {
                    var offset = battleOffset * (19 * 10) + (19 * i);
                    var item = Item.parseItem(items, offset, (Item)null);
                    equipment.Add(item);
                    if (item is not null && !item.Equals(companion.Equipment[item.Position], true))
                        ItemEvaluator.EquipItem(companion, item);
                }

                foreach (var pos in ((ItemType[])Enum.GetValues(typeof(ItemType))).Where(pos => equipment.All(it => it?.Position != pos)))
                    ItemEvaluator.DeleteItem(companion, pos);
            }
        }
        /// <summary>
        /// Needs the sibling "owngroupname" key. An empty name returns after storing it, leaving
        /// Account.Guild as it was. The Guild object is shared per name and server through
        /// GetOrInsertGuild, and the member, potion and save updates are made under a lock on that
        /// instance.
        /// </summary>
        void ParseOwnGroupSave(string owngroupsave)
        {
            if (!NewData.TryGetValue("owngroupname", out string ogn))
                return;
            
            Account.GuildName = ogn;
            if (Account.GuildName == "")
                return;
            
            var guild = Guild.GetOrInsertGuild(Account.GuildName, Account.Server);
            Account.Guild = guild;
            CheckedParsing("owngrouprank", (string owngrouprank) => guild.Rank = int.Parse(owngrouprank));
            lock (guild)
            {
                CheckedParsing("owngroupmember", (string owngroupmember) => guild.UpdateMember(owngroupmember));
                CheckedParsing("owngrouppotion", guild.UpdateMemberPotions);
                guild.UpdateGroupSave(owngroupsave);
            }
            // Six '/'-separated fields, read as a price in hundredths followed by an integer for
            // each of three buildings. When the key is missing, the fallback sets GuildSkillPrice
            // to null.
            CheckedParsing("groupskillprice", (string groupskillprice) =>
            {
                string[] array = groupskillprice.Split('/');
                guild.GuildSkillPrice = new(){
                    [GuildBuildingType.Treasure] = (long.Parse(array[0]) / 100.0, int.Parse(array[1])),
                    [GuildBuildingType.Instructor] = (long.Parse(array[2]) / 100.0, int.Parse(array[3])),
                    [GuildBuildingType.GuildPet] = (long.Parse(array[4]) / 100.0, int.Parse(array[5]))
                };
            }, () => guild.GuildSkillPrice = null);
            CheckedParsing("owngroupdescription", (string owngroupdescription) =>
            {
                // Splits only at the first '§': the coat code goes before it, and everything after
                // it, including further '§', becomes the info. Without '§' the whole text becomes
                // the info and CoatCode keeps its old value. The info is decoded in either case.
                string[] array3 = owngroupdescription.Split('§', 2);
                if (array3 is { Length: 2 })
                {
                    string coatCode = array3[0];
                    string groupInfo = array3[1];
                    guild.CoatCode = coatCode;
                    guild.GuildInfo = groupInfo;
                }
                else
                {
                    guild.GuildInfo = owngroupdescription;
                }
                guild.GuildInfo = guild.GuildInfo.GetSFDecString();
            });
        }
        void ParseChatWhisper(string chatwhisper) => Account.Guild?.UpdateWhispers(chatwhisper, Account);
        void ParseChatHistory(string chathistory) => Account.Guild?.UpdateGuildChat(chathistory);
        /// <summary>
        /// Updates the shared Guild for the named group without assigning it to the account. An
        /// empty or missing name does nothing.
        /// </summary>
        void ParseOtherGroup(string othergroup)
        {
            if (!NewData.TryGetValue("othergroupname", out string ogn)) 
                return;
            if (ogn == "")
                return;
            
            var guild = Guild.GetOrInsertGuild(ogn, Account.Server);
            CheckedParsing("othergrouprank", (string othergrouprank) => guild.Rank = Convert.ToInt32(othergrouprank));
            lock (guild)
            {
                CheckedParsing("othergroupmember", (string othergroupmember) => guild.UpdateMember(othergroupmember));
                guild.UpdateGroupSave(othergroup);
            }
            CheckedParsing("othergroupfightcost", (string othergroupfightcost) => guild.FightPrice = (double)long.Parse(othergroupfightcost) / 100.0);
            CheckedParsing("othergroupdescription", (string description) =>
            {
                // Unlike the own-group parser, this keeps only the text between the first and
                // second '§': "c§info§more" gives "info".
                guild.GuildInfo = (description.Contains('§') ? description.Split('§')[1] : description).GetSFDecString();
            });
        }
        /// <summary>
        /// Entries are ';'-separated, each with ',' fields in the order rank, name, guild, level,
        /// honor, class. One malformed entry throws while the list is built, so OtherPlayerHoF is
        /// not assigned at all.
        /// </summary>
        void ParseRanklistPlayer(string ranklistplayer)
        {
            this.OtherPlayerHoF =
            [
                .. ranklistplayer.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s =>
                {
                    var tmp = s.Split(',');
                    return new OtherPlayer(Account.Server)
                    {
                        Rank = int.Parse(tmp[0]),
                        Name = tmp[1],
                        GuildName = tmp[2],
                        Level = int.Parse(tmp[3]),
                        Honor = int.Parse(tmp[4]),
                        Class = (ClassType)int.Parse(tmp[5])
                    };
                })
            ];
        }
        /// <summary>
        /// The "Arenarank" value is stored in UnderworldRank on this response.
        /// </summary>
        void ParseArenaRank(string arenarank) => this.UnderworldRank = Convert.ToInt32(arenarank);
        void ParseUnderworldRank(string underworldrank) => Account.Underworld.Rank = int.Parse(underworldrank);
        void ParseGemstoneBackpackSlot(string gemstonebackpackslot) => this.GemMineResult = Convert.ToInt32(gemstonebackpackslot);
        /// <summary>
        /// The list is assigned before parsing, so if a malformed entry throws, the entries before
        /// it stay in HofGuilds. A sixth field of "1" marks the guild as under attack.
        /// </summary>
        void ParseRanklistGroup(string ranklistgroup)
        {
            HofGuilds = [];
            var groups = ranklistgroup.Split(';').Where(a => a != "");

            foreach (var g in groups)
            {
                var tmp = g.Split(',');
                HofGuilds.Add(new()
                {
                    Rank = int.Parse(tmp[0]),
                    Name = tmp[1],
                    Leader = tmp[2],
                    Member = int.Parse(tmp[3]),
                    Honor = int.Parse(tmp[4]),
                    UnderAttack = tmp[5] == "1"
                });
            }
        }
        /// <summary>
        /// Any value above zero counts as a win.
        /// </summary>
        void ParseGambleGoldValue(string gamblegoldvalue) => this.WonGamble = int.Parse(gamblegoldvalue) > 0;
        void ParseGambleCoinValue(string gamblecoinvalue) => this.WonGamble = Convert.ToInt32(gamblecoinvalue) > 0;
        void ParseMessageText(string messagetext) => this.ViewMail = messagetext;
        /// <summary>
        /// The reward is in hundredths and is only logged. Account.update() is then called.
        /// </summary>
        void ParseWorkReward(string workreward)
        {
            double gold = Convert.ToInt64(workreward) / 100.0;
            Account.Log.Info($"Finished City Guard. Got: {gold.Pretty()} gold", LogSource.CityGuard);
            Account.update();
        }
        void ParseSfHomeId(string sfHomeId) => Account.SfHomeId = sfHomeId.GetSFDecString();
        void ParseDummyEquipment(string dummy)
        {
            Account.Manequin ??= new Equipment();
            Account.Manequin.Update(SFTools.MakeList(dummy));
        }
        /// <summary>
        /// Field 0 is the result type and field 1 the amount, in hundredths for the two gold types.
        /// The result is only logged; no state is stored.
        /// </summary>
        void ParseWheelResult(string wheelresult)
        {
            List<string> val2 = SFTools.MakeList(wheelresult);
            FortuneResponseType type = (FortuneResponseType)SFTools.ConvertToInt32(val2[0], 0, false);
            double x = SFTools.ConvertToInt64(val2[1], 0L, false);
            if (type == FortuneResponseType.Gold_Large || type == FortuneResponseType.Gold_Small)
                x /= 100.0;
            this.Account.Log.writeLog($"Turned wheel of fortune: {WheelOfFortuneData.getResponseTypeText(type, (int)x)}: {x.Pretty()}", LogWeight.Info, LogSource.WheelOfFurtune);
        }
        /// <summary>
        /// Only logs the collected reward. Nothing is stored on the account or on this response.
        /// </summary>
        void ParseDailyReward(string dailyreward)
        {
            Account.Log.writeLog("Collected daily reward", LogWeight.Info, LogSource.Tavern);
            var reward = new BattleReward(dailyreward, null) { Won = true };
            string rewardText = reward.GetStandardRewardLogString(true, false);
            Account.Log.writeLog(rewardText, LogWeight.Info, LogSource.Tavern);
        }
        /// <summary>
        /// Values come in (type, tier) pairs, and an odd trailing value is ignored. Types that are
        /// not defined become Unknown, and the old rewards are cleared first.
        /// </summary>
        void ParseCalendarInfo(string calenderinfo)
        {
            int[] calendar = SFTools.MakeIntList(calenderinfo);
            Account.Calendar.Rewards.Clear();
            for (int ci = 0; ci + 1 < calendar.Length; ci += 2)
            {
                CalendarRewardType rewardType = (CalendarRewardType)calendar[ci];
                if (!Enum.IsDefined(rewardType))
                    rewardType = CalendarRewardType.Unknown;
                int tier = calendar[ci + 1];
                Account.Calendar.Rewards.Add(new CalendarReward { Type = rewardType, Tier = tier });
            }
        }
        /// <summary>
        /// A first value of 0, or an empty list, clears the reward. Otherwise the first two values
        /// build it, and a single value throws.
        /// </summary>
        void ParseAdventCalendar(string adventscalendar)
        {
            long[] adventCalendarDetails = SFTools.MakeLongList(adventscalendar);
            Account.AdventReward = adventCalendarDetails.FirstOrDefault() == 0L ? null : new Reward(adventCalendarDetails[0], adventCalendarDetails[1]);
        }
        private void ParseDailyTaskRewards(string rewards) => Account.Tasks.Daily.Rewards = Tasks.parseRewards(rewards);
        private void ParseEventTaskRewards(string rewards) => Account.Tasks.Events.Rewards = Tasks.parseRewards(rewards);
        /// <summary>
        /// Tasks take four values each, starting at index 0, and the list is cleared first. With 9
        /// values the tasks are built from indices 0–3 and 4–7, and value 8 is ignored.
        /// </summary>
        private void ParseEventTaskList(string tasks)
        {
            long[] array = SFTools.MakeLongList(tasks);
            Account.Tasks.Events.Tasks.Clear();
            for (int i = 0; i + 4 <= array.Length; i += 4)
            {
                var span = array[i..(i + 4)];
                Account.Tasks.Events.Tasks.Add(new(span));
            }
        }
        /// <summary>
        /// Starts at index 1, so the first value is skipped. With 9 values the tasks are built from
        /// indices 1–4 and 5–8.
        /// </summary>
        void ParseDailyTaskList(string tasks)
        {
            long[] array = SFTools.MakeLongList(tasks);
            Account.Tasks.Daily.Tasks.Clear();
            for (int i = 1; i + 4 <= array.Length; i += 4)
            {
                var span = array[i..(i + 4)];
                Account.Tasks.Daily.Tasks.Add(new(span));
            }
        }
        /// <summary>
        /// The values are start time, end time and theme. An undefined theme becomes Unknown, and
        /// fewer than three values throws.
        /// </summary>
        void ParseEventTaskInfo(string eventInfo)
        {
            int[] values = SFTools.MakeIntList(eventInfo);
            var events = Account.Tasks.Events;
            events.Theme = (EventTaskTheme)(values[2]);
            if (!Enum.IsDefined(events.Theme))
                events.Theme = EventTaskTheme.Unknown;
            events.Start = Account.Server.GetLocalTime(values[0]);
            events.End = Account.Server.GetLocalTime(values[1]);
        }
        /// <summary>
        /// The first value is one higher than the DiceType, and gold amounts are in hundredths:
        /// "1/250" gives type 0 with an amount of 250, which becomes 2.5 if that type is Gold.
        /// </summary>
        void ParseDiceReward(string dicereward)
        {
            List<string> val9 = SFTools.MakeList(dicereward);
            var type = (DiceType)(Convert.ToInt32(val9[0]) - 1);
            double rewardAmount = Convert.ToInt64(val9[1]);
            if (type == DiceType.Gold)
                rewardAmount /= 100.0;
            this.DiceReward = new(type, rewardAmount);
        }
        void ParseEventStatus(string eventStatus) => this.Account.SpecialEvent =  EventStatus.Parse(eventStatus, Account.Server);
        /// <summary>
        /// The event object is created on demand. Negative counts are clamped to 0 before the cast
        /// to uint.
        /// </summary>
        void ParseWbRankingInternationalMax(string val) => (this.Account.WorldBoss.Event ??= new WorldBossEvent()).MaxInternationalRanks = (uint)Math.Max(0, val.ConvertToInt32(0, false));
        void ParseWbRankingWorldMax(string val) => (this.Account.WorldBoss.Event ??= new WorldBossEvent()).MaxWorldRanks = (uint)Math.Max(0, val.ConvertToInt32(0, false));
        void ParseWbRankingFighterMax(string val) => (this.Account.WorldBoss.Event ??= new WorldBossEvent()).MaxFighterRanks = (uint)Math.Max(0, val.ConvertToInt32(0, false));
        void ParseLegendaryDungeonTime(string raw) => this.Account.LegendaryDungeon.UpdateTime(raw, Account.Server);
        /// <summary>
        /// Pending items are cleared when this reply lacks "iapendingitems". When it has them, they
        /// are applied right after this key.
        /// </summary>
        void ParseLegendaryDungeon(string raw)
        {
            this.Account.LegendaryDungeon.UpdateMain(raw);
            if (!NewData.ContainsKey("iapendingitems"))
                this.Account.LegendaryDungeon.ClearPendingItems();
        }
        void ParseLegendaryDungeonPendingItems(string raw) => this.Account.LegendaryDungeon.UpdatePendingItems(raw, Account.Server);

		/// <summary>
		/// Values come in (feature type, value) pairs. The list is rebuilt from scratch, and an odd
		/// trailing value is ignored.
		/// </summary>
		void ParseUnlockFeature(string unlockfeature)
		{
            List<string> val5 = SFTools.MakeList(unlockfeature);
            Account.UnlockableFeatures.Clear();
            for (int num4 = 0; num4 < val5.Count - 1; num4 += 2)
            {
                var unlockableFeature = new UnlockableFeature((UnlockableFeatureType)Convert.ToInt32(val5[num4]), Convert.ToInt32(val5[num4 + 1]));

                Account.UnlockableFeatures.Add(unlockableFeature);
            }
		}
        /// <summary>
        /// The notification is raised only when the update reports a change; the same pattern is
        /// used for the shadow and class sides below.
        /// </summary>
        void ParseDungeonProgressLight(string dungeonprogresslight) { if (this.Account.DungeonCollection.UpdateDungeonProgress(dungeonprogresslight, DungeonSideType.Light)) this.Account.NotifyPropertyChanged(nameof(this.Account.DungeonCollection)); }
        void ParseDungeonProgressShadow(string dungeonprogressshadow) { if (this.Account.DungeonCollection.UpdateDungeonProgress(dungeonprogressshadow, DungeonSideType.Shadow)) this.Account.NotifyPropertyChanged(nameof(this.Account.DungeonCollection)); }
        void ParseDungeonProgressClass(string progress) { if (this.Account.DungeonCollection.UpdateDungeonProgress(progress, DungeonSideType.Class)) this.Account.NotifyPropertyChanged(nameof(this.Account.DungeonCollection)); }

        /// <summary>
        /// Field 0 is a zero-based level, so it gets +1, and field 2 is the day. A day of 0 means
        /// the portal is closed.
        /// </summary>
        void ParsePortalProgress(string portalprogress)
        {
            var val2 = SFTools.MakeList(portalprogress);
            var day = int.Parse(val2[2]);
            var level = int.Parse(val2[0]) + 1;
            var open = day != 0;
            bool changed = Account.LastPortalAttackDay != day;
            Account.LastPortalAttackDay = day;
            if (Account.DungeonCollection.Dungeons.TryGetValue(DungeonType.Portal, out var portal))
            {
                // The old value is read before the assignment in each comparison, so changed
                // becomes true only when the assignment actually changes the value.
                changed |= portal.IsUnlocked != (portal.IsUnlocked = open);
                changed |= portal.Progress != (portal.Progress = level);
            }
            if (changed)
                Account.NotifyPropertyChanged(nameof(Account.DungeonCollection));
        }

        /// <summary>
        /// The day comes from the third field and must lie between 0 and 366. Anything else, or
        /// fewer than three fields, clears LastClassPortalAttackDay and logs an error.
        /// </summary>
        void ParseClassPortalProgress(string classportalprogress)
        {
            List<string> val5 = SFTools.MakeList(classportalprogress);
            if (val5.Count < 3 || !int.TryParse(val5[2], out int day) || day is < 0 or > 366)
            {
                Account.LastClassPortalAttackDay = null;
                Account.Log.Error("Invalid Class World portal progress", LogSource.Portal);
                return;
            }
            Account.LastClassPortalAttackDay = day;
        }
        /// <summary>
        /// Returns without setting FightResponse unless both the fight and header lists exist. The
        /// reward is flagged for fortress player fights. Base dungeon and underworld gather fights
        /// carry the foe's life across their chained fights.
        /// </summary>
        void ParseFightResult(string fightresult)
        {
            if (!ExtractList("fight", out var fightS))
                return;
            
            if (!ExtractList("fightheader", out var fightheads))
                return;

            var battleReward = new BattleReward(fightresult, Account.Server, Command is FortressStartPlayerFightCommand);

            bool withCompanions = Command is EnterBaseDungeonCommand or UnderworldGatherCommand;

            var fightRounds = GetFightRoundsFromFightList(fightS, fightheads, withCompanions);

            FightResponse = new(battleReward, fightRounds, Account);
        }
    }
}
