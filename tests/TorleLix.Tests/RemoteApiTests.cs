/*
 * Drives the remote API over HTTP against the process started by Harness, using Basic credentials
 * of either the admin or a REMOTE.USER entry set through GlobalSettings. Call sends one request
 * and parses any non-empty body as JSON, and Ok adds the assertion of a 200 on top of it. Each
 * test then checks both the reply and the resulting state, at Harness.StandIn's game characters
 * and at the in-process Account objects. All tests share one running bot, so each logs in its own
 * distinctly named character and addresses it by the upper-cased name as its block.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using TorleLix.Common;
using TorleLix.Stubs;
using Http = System.Net.Http.HttpMethod;

namespace TorleLix.Tests;

/// <summary>The remote API over HTTP, against the stand-in game server.</summary>
public class RemoteApiTests
{
    /// <summary>
    /// Harness.EnsureStarted runs first so that RemotePort is set before the base address is built.
    /// The credentials go into every request as a Basic header, so each request is checked on its
    /// own.
    /// </summary>
    private static HttpClient Client(string user, string password)
    {
        Harness.EnsureStarted();
        var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Harness.RemotePort}") };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));
        return http;
    }

    private static HttpClient Admin() => Client(Harness.AdminUser, Harness.AdminPassword);

    /// <summary>
    /// Does not check the status, so tests can assert refusals. An empty body gives a null node,
    /// while a non-empty body that is not JSON makes JsonNode.Parse throw. The raw response is
    /// returned for its headers, such as Session-Id.
    /// </summary>
    private static async Task<(HttpStatusCode Status, JsonNode? Body, HttpResponseMessage Response)> Call(
        HttpClient http, Http method, string url, string? body = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body is null ? null : new StringContent(body) };
        var response = await http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? null : JsonNode.Parse(text), response);
    }

    /// <summary>The call must succeed; gives the body.</summary>
    private static async Task<JsonNode> Ok(HttpClient http, Http method, string url, string? body = null)
    {
        var (status, json, _) = await Call(http, method, url, body);
        // The message carries method, url, numeric status and body, so a failure shows what the
        // server answered.
        Assert.True(status == HttpStatusCode.OK, $"{method} {url}: {(int)status} {json}");
        return json!;
    }

    /// <summary>
    /// Reads response.success and throws if either node is missing, so it fits only replies to
    /// actions.
    /// </summary>
    private static bool Success(JsonNode result) => (bool)result["response"]!["success"]!;

    /// <summary>
    /// Each element of response.accounts is an object keyed by block names, and the keys of all
    /// elements are flattened into one list; for example, [{"A":…},{"B":…}] gives [A, B].
    /// </summary>
    private static List<string> Blocks(JsonNode tree) =>
        tree["response"]!["accounts"]!.AsArray().SelectMany(e => e!.AsObject().Select(p => p.Key)).ToList();

    /// <summary>Sets (or with no password removes) a REMOTE.USER entry.</summary>
    private static void SetUser(string user, string? password, params string[] blocks) =>
        GlobalSettings.Settings.RemoteUser = [.. GlobalSettings.Settings.RemoteUser.Where(u => u.User != user),
            .. password is null ? [] : new[] { new RemoteUser { User = user, Password = password, Accounts = [.. blocks] } }];

    /// <summary>
    /// Polls up to 120 times at 250 ms, about 30 seconds, then evaluates once more inside the
    /// assertion so that a condition that turned true during the last sleep still passes.
    /// </summary>
    private static void WaitFor(Func<bool> condition, string what)
    {
        for (var i = 0; i < 120 && !condition(); i++) Thread.Sleep(250);
        Assert.True(condition(), what);
    }

    [Fact]
    public async Task Admin_reads_describes_adds_starts_and_deletes_an_account()
    {
        Harness.LoginNewAccount("rapiseen");
        using var http = Admin();

        var tree = await Ok(http, Http.Get, "/");
        Assert.Contains("RAPISEEN", Blocks(tree));
        // OPTIONS describes an account by the names of its callable actions and readable
        // properties.
        var options = await Ok(http, Http.Options, "/accounts/RAPISEEN");
        Assert.Contains(options["actions"]!.AsArray(), a => (string)a!["name"]! == "Start");
        Assert.Contains(options["properties"]!.AsArray(), p => (string)p!["name"]! == "Inventory");

        // The $$ raw string keeps single braces as JSON, while {{…}} interpolates the game host.
        var added = await Ok(http, Http.Put, "/accounts",
            $$"""{"block":"RAPIADDED","address":"{{Harness.GameHost}}","user":"rapiadded","password":"pass"}""");
        Assert.True((bool)added["response"]!["data"]!);
        // The PUT is checked in process: the running bot must now find the new block.
        var acc = Bot.CurrentBot.findAccount("RAPIADDED");
        Assert.NotNull(acc);

        await Ok(http, Http.Post, "/accounts/RAPIADDED!start");
        // Starting is asynchronous, so the test waits until the game server has seen the login
        // before checking IsStarted.
        WaitFor(() => Harness.StandIn.Game.Received.Any(c => c.Name == "Login" && c.Args[0] == "rapiadded"), "the started account logged in");
        Assert.True(acc!.IsStarted);

        // Deleting a started account also stops it, and the other blocks stay in the tree.
        await Ok(http, Http.Delete, "/accounts/RAPIADDED");
        Assert.Null(Bot.CurrentBot.findAccount("RAPIADDED"));
        Assert.False(acc.IsStarted);
        Assert.Contains("RAPISEEN", Blocks(await Ok(http, Http.Get, "/")));
    }

    [Fact]
    public async Task A_user_reaches_only_the_listed_accounts_and_keeps_a_session()
    {
        var own = Harness.LoginNewAccount("rapiown");
        var other = Harness.LoginNewAccount("rapiother");
        // The user is granted RAPIOWN only, so RAPIOTHER must stay out of reach.
        SetUser("rapiuser", "userpw", "RAPIOWN");
        using var http = Client("rapiuser", "userpw");

        var (status, tree, response) = await Call(http, Http.Get, "/");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(["RAPIOWN"], Blocks(tree!));
        // Only inequality with 200 is asserted, so any refusal or not-found passes for a block
        // outside the user's list.
        Assert.NotEqual(HttpStatusCode.OK, (await Call(http, Http.Get, "/accounts/RAPIOTHER")).Status);
        // Adding accounts is refused with 401 for this user, and the next line shows that the
        // refused PUT created nothing.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(http, Http.Put, "/accounts",
            $$"""{"block":"RAPISNEAK","address":"{{Harness.GameHost}}","user":"rapisneak","password":"pass"}""")).Status);
        Assert.Null(Bot.CurrentBot.findAccount("RAPISNEAK"));
        // A wrong password is refused even for a known user name.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(Client("rapiuser", "wrong"), Http.Get, "/")).Status);

        // The session issued to the user works without credentials.
        using var session = new HttpClient { BaseAddress = http.BaseAddress };
        // The Session-Id header of the first reply is sent alone, with no Authorization header.
        session.DefaultRequestHeaders.Add("Session-Id", response.Headers.GetValues("Session-Id").Single());
        Assert.Equal(["RAPIOWN"], Blocks(await Ok(session, Http.Get, "/")));

        // A bot-wide operation acts on the user's accounts only.
        await Ok(http, Http.Post, "/!startAllAccounts");
        WaitFor(() => own.IsStarted, "the user's account started");
        Assert.False(other.IsStarted);
        // Stops the started account so it does not keep running while the other tests share the
        // bot.
        own.stop();
    }

    [Fact]
    public async Task Inventory_sells_the_item_of_a_bag_slot_at_the_game_server()
    {
        var acc = Harness.LoginNewAccount("rinvseller");
        var character = Harness.StandIn.Game.Characters["rinvseller"];
        var silver = character.Silver;
        // The sell price of the item in bag slot 0, as the game server records it, used to check
        // the silver after the sale.
        var price = character.Bag[0]![Item.RecSellPrice];
        using var http = Admin();

        var inventory = await Ok(http, Http.Get, "/accounts/RINVSELLER/inventory");
        Assert.Contains(inventory["response"]!["items"]!.AsArray(), i => (int)i!["bagPosition"]! == 0);

        // The body is the bare JSON number 0, the bag position to sell.
        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RINVSELLER/inventory!sellItem", "0")));
        Assert.Contains(Harness.StandIn.Game.Received, c => c.Name == "Sell" && c.Character == "rinvseller");
        Assert.Null(character.Bag[0]);
        Assert.Equal(silver + price, character.Silver);
        // The account's own bag snapshot is empty at slot 0 too, so the client side followed the
        // sale.
        Assert.Null(acc.Bag.Snapshot()[0]);
    }

    [Fact]
    public async Task Dice_game_rolls_both_rounds_at_the_game_server()
    {
        var acc = Harness.LoginNewAccount("rdiceplayer");
        var character = Harness.StandIn.Game.Characters["rdiceplayer"];
        var gamesLeft = character.DiceGamesLeft;
        using var http = Admin();

        // The argument is a JSON string naming how the first round is paid.
        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RDICEPLAYER/diceGame!rollFirstRound", "\"Free\"")));
        Assert.All(character.Dice, d => Assert.NotEqual(0, d));
        var dice = await Ok(http, Http.Get, "/accounts/RDICEPLAYER/diceGame");
        Assert.Equal(5, dice["response"]!["currentDice"]!.AsArray().Count);

        // Builds a five-element array from the current dice: the first two become RollAgain and
        // the rest keep their values as strings. For example, dice 3,5,1,2,4 give
        // ["RollAgain","RollAgain","1","2","4"].
        var keep = "[" + string.Join(",", acc.DiceGame.CurrentDice!.Select((d, i) => i < 2 ? "\"RollAgain\"" : $"\"{d}\"")) + "]";
        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RDICEPLAYER/diceGame!rollSecondRound", keep)));
        // Both rounds together use up one game, while two RollDice calls reach the server.
        Assert.Equal(gamesLeft - 1, character.DiceGamesLeft);
        Assert.Equal(gamesLeft - 1, acc.DiceGame.GamesLeft);
        Assert.Null(acc.DiceGame.CurrentDice);
        Assert.Equal(2, Harness.StandIn.Game.Received.Count(c => c.Name == "RollDice" && c.Character == "rdiceplayer"));
    }

    [Fact]
    public async Task Guild_donates_to_a_building_and_signs_up_for_the_attack_at_the_game_server()
    {
        var game = Harness.StandIn.Game;
        // The character and its guild are made at the game server before login, so the account
        // loads the guild when it first logs in.
        var character = game.AddCharacter("rguildfounder", "pass");
        var guild = game.AddGuild("RemoteApiGuild", character);
        var acc = Harness.LoginNewAccount("rguildfounder");
        var silver = character.Silver;
        using var http = Admin();

        var info = (await Ok(http, Http.Get, "/accounts/RGUILDFOUNDER/guild"))["response"]!;
        Assert.Equal("RemoteApiGuild", (string)info["name"]!);
        Assert.Equal(10, (int)info["treasureLevel"]!);

        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RGUILDFOUNDER/guild!upgradeBuilding", "\"Treasure\"")));
        Assert.Equal(11, guild.Levels[(int)GuildBuildingType.Treasure]);
        // The donation costs GameGuild.Price(0) silver at the server, and the account's own
        // treasure skill ends at 1.
        Assert.Equal(silver - GameGuild.Price(0), character.Silver);
        Assert.Equal(11, acc.Guild!.Treasure);
        Assert.Equal(1, acc.OwnTreasureSkill);

        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RGUILDFOUNDER/guild!joinAttack")));
        Assert.Equal(10, guild.Members[0].SignUp);
        Assert.Equal(AttackState.Fight, acc.AttackStatus);

        Assert.True(Success(await Ok(http, Http.Post, "/accounts/RGUILDFOUNDER/guild!invitePlayer", "\"rguildrecruit\"")));
        // The property pattern matches the exact call: its name, its character and a single
        // argument.
        Assert.Contains(game.Received.ToList(), c => c is { Name: "InvitePlayer", Character: "rguildfounder", Args: ["rguildrecruit"] });
    }

    [Fact]
    public async Task Paths_and_descriptions_answer_what_exists()
    {
        Harness.LoginNewAccount("rapidescribed");
        using var http = Admin();

        // An unknown block and an unknown sub-path both give 404 rather than an empty 200.
        Assert.Equal(HttpStatusCode.NotFound, (await Call(http, Http.Get, "/accounts/RAPINOSUCH")).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await Call(http, Http.Get, "/accounts/RAPIDESCRIBED/nothing")).Status);
        var properties = (await Ok(http, Http.Options, "/accounts/RAPIDESCRIBED"))["properties"]!.AsArray();
        // isList is left out for a scalar property such as Block, and it is true for a list
        // property such as Items.
        Assert.Null(properties.Single(p => (string)p!["name"]! == "Block")!["isList"]);
        Assert.Equal(true, (bool?)(await Ok(http, Http.Options, "/accounts/RAPIDESCRIBED/inventory"))["properties"]!.AsArray()
            .Single(p => (string)p!["name"]! == "Items")!["isList"]);
    }

    [Fact]
    public async Task Inventory_equips_toilets_dismantles_and_flushes_at_the_game_server()
    {
        var acc = Harness.LoginNewAccount("rinvworker");
        var character = Harness.StandIn.Game.Characters["rinvworker"];
        var shoes = character.Bag[0];
        // Metal and the dismantles left are read before any action, to check the dismantle later.
        var (metal, dismantles) = (character.Metal, character.DismantleLeft);
        using var http = Admin();
        const string inv = "/accounts/RINVWORKER/inventory";

        // Equip moves the very item object from bag slot 0 into the shoes slot.
        Assert.True(Success(await Ok(http, Http.Post, inv + "!equip", "0")));
        Assert.Same(shoes, character.Equipment[ItemEquipPos.Shoes]);
        Assert.True(Success(await Ok(http, Http.Post, inv + "!toiletItem", "1")));
        Assert.Null(character.Bag[1]);
        Assert.Equal(0, character.ToiletSacrifices);
        // The toilet refuses the item in slot 2, and that item stays in the bag.
        Assert.False(Success(await Ok(http, Http.Post, inv + "!toiletItem", "2")));
        Assert.NotNull(character.Bag[2]);
        character.ToiletMana = character.ToiletManaMax; // the account learns it from the next answer
        Assert.True(Success(await Ok(http, Http.Post, inv + "!dismantleItem", "2")));
        Assert.Null(character.Bag[2]);
        Assert.Equal(dismantles - 1, character.DismantleLeft);
        Assert.True(character.Metal > metal);
        // Selling slot 4 is refused. The next line shows that the account's DismantleLeft already
        // matches the server after these answers.
        Assert.False(Success(await Ok(http, Http.Post, inv + "!sellItem", "4")));
        Assert.Equal(acc.Blacksmith.DismantleLeft, character.DismantleLeft);
        // The flush raises the toilet to level 2 and leaves an amulet somewhere in the bag.
        Assert.True(Success(await Ok(http, Http.Post, inv + "!flushToilet")));
        Assert.Equal(2, character.ToiletLevel);
        Assert.Contains(character.Bag, i => i?[Item.RecType] == (long)ItemType.Amulet);
    }

    [Fact]
    public async Task Dice_game_refuses_a_second_round_without_a_first_and_dice_not_on_the_table()
    {
        Harness.LoginNewAccount("rdicerules");
        var character = Harness.StandIn.Game.Characters["rdicerules"];
        using var http = Admin();
        const string dice = "/accounts/RDICERULES/diceGame";

        // A second round before any first round is refused, and so is a first round paid with
        // None; neither reaches the game server.
        Assert.False(Success(await Ok(http, Http.Post, dice + "!rollSecondRound", "[\"RollAgain\",\"RollAgain\",\"RollAgain\",\"RollAgain\",\"RollAgain\"]")));
        Assert.False(Success(await Ok(http, Http.Post, dice + "!rollFirstRound", "\"None\"")));
        Assert.DoesNotContain(Harness.StandIn.Game.Received, c => c.Name == "RollDice" && c.Character == "rdicerules");
        Assert.True(Success(await Ok(http, Http.Post, dice + "!rollFirstRound", "\"Hourglass\"")));
        // While a first round is open, another first round is refused.
        Assert.False(Success(await Ok(http, Http.Post, dice + "!rollFirstRound", "\"Free\"")));
        // Picks the lowest value from 1 to 9 that is not on the table (for example, dice 1,2,4,4,7
        // give 3), so keeping it must fail.
        var notOnTable = Enumerable.Range(1, 9).First(d => !character.Dice.Contains(d));
        Assert.False(Success(await Ok(http, Http.Post, dice + "!rollSecondRound", $"[{notOnTable},0,0,0,0]")));
        Assert.Equal(1, Harness.StandIn.Game.Received.Count(c => c.Name == "RollDice" && c.Character == "rdicerules"));
        // An unknown payment name fails reading the body with 400 instead of giving a
        // success=false reply.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call(http, Http.Post, dice + "!rollFirstRound", "\"Gems\"")).Status);
    }

    [Fact]
    public async Task Sessions_and_users_are_checked_on_every_request()
    {
        Harness.LoginNewAccount("rapisession");
        SetUser("rapileaver", "leaverpw", "RAPISESSION");
        using var http = Client("rapileaver", "leaverpw");
        var (status, _, response) = await Call(http, Http.Get, "/");
        Assert.Equal(HttpStatusCode.OK, status);

        // Header names are case-insensitive.
        using var session = new HttpClient { BaseAddress = http.BaseAddress };
        // The header is sent in lower case to show that the server matches it without regard to
        // case.
        session.DefaultRequestHeaders.Add("session-id", response.Headers.GetValues("Session-Id").Single());
        Assert.Equal(["RAPISESSION"], Blocks(await Ok(session, Http.Get, "/")));
        using var forged = new HttpClient { BaseAddress = http.BaseAddress };
        // A Session-Id the server never issued is refused with 401.
        forged.DefaultRequestHeaders.Add("Session-Id", "SID:forged");
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(forged, Http.Get, "/")).Status);

        // A user taken out of REMOTE.USER is refused.
        SetUser("rapileaver", null);
        // The same client with unchanged credentials is now refused, so users are looked up on
        // each request rather than fixed at the first login.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(http, Http.Get, "/")).Status);
    }

    [Fact]
    public async Task Guild_refuses_a_donation_without_gold_and_a_second_sign_up()
    {
        var game = Harness.StandIn.Game;
        var founder = game.AddCharacter("rguildboss", "pass");
        var member = game.AddCharacter("rguildpoor", "pass");
        var guild = game.AddGuild("RemoteApiPoorGuild", founder, member);
        // Zero silver makes the instructor donation fail at the server.
        member.Silver = 0;
        var acc = Harness.LoginNewAccount("rguildpoor");
        using var http = Admin();
        const string url = "/accounts/RGUILDPOOR/guild";

        var refused = (await Ok(http, Http.Post, url + "!upgradeBuilding", "\"Instructor\""))["response"]!;
        Assert.False((bool)refused["success"]!);
        // A refusal carries a non-empty error text beside success=false.
        Assert.False(string.IsNullOrEmpty((string?)refused["error"]));
        Assert.Equal(10, guild.Levels[(int)GuildBuildingType.Instructor]);
        Assert.Equal(0, acc.OwnMasterSkill);

        // Signing up for defense works once, and the second sign-up below is refused.
        Assert.True(Success(await Ok(http, Http.Post, url + "!joinDefense")));
        Assert.Equal(1, guild.Members[1].SignUp);
        Assert.Equal(AttackState.Defense, acc.AttackStatus);
        Assert.False(Success(await Ok(http, Http.Post, url + "!joinDefense")));
        Assert.Equal(2, (await Ok(http, Http.Get, url))["response"]!["members"]!.AsArray().Count);
    }

    // The account rates its open dungeons and enters a dungeon or a pet dungeon.
    [Fact]
    public async Task Account_rates_its_dungeons_and_enters_a_dungeon_and_a_pet_dungeon_with_the_best_rated_pet()
    {
        // Pets and a free-dungeon time an hour ahead are set before login so the account loads
        // them. That time is why the later entry without mushrooms fails.
        var character = Harness.StandIn.Game.AddCharacter("rdungeon", "pass");
        (character.Pets[0], character.Pets[1], character.Pets[2], character.NextFreeDungeon) = (10, 60, 1, GameCharacter.Now + 3600);
        var acc = Harness.LoginNewAccount("rdungeon");
        using var http = Admin();
        const string url = "/accounts/RDUNGEON";

        // dungeonWinChances is an action, and it answers a list giving, for each dungeon, its
        // number, its progress and a win chance in percent.
        var odds = (await Ok(http, Http.Post, url + "!dungeonWinChances"))["response"]!.AsArray();
        var mines = Assert.Single(odds, o => (int)o!["dungeon"]! == (int)DungeonType.Mines_of_Gloria)!;
        Assert.Equal(1, (int)mines["progress"]!);
        Assert.InRange((decimal)mines["winChancePercent"]!, 0, 100);

        // Without mushrooms the entry is refused while the next free dungeon is still an hour
        // away; allowing mushrooms enters it.
        Assert.False(Success(await Ok(http, Http.Post, url + "!enterDungeon", """{"dungeon":"Mines_of_Gloria"}""")));
        Assert.True(Success(await Ok(http, Http.Post, url + "!enterDungeon", """{"dungeon":"Mines_of_Gloria","mushrooms":true}""")));
        Assert.Equal(1, character.LightProgress[1]);

        // Only the level 60 shadow pet (index 2) beats the first shadow monster (level 10, 5000 life).
        Assert.True(Success(await Ok(http, Http.Post, url + "!enterDungeon", """{"dungeon":"Pet_Shadow"}""")));
        var fight = Assert.Single(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "rdungeon" && r.Name == "PetDungeonFight");
        Assert.Equal(["1", "2"], fight.Args);
        // The pet dungeon's progress steps to 2, and the next free pet dungeon moves into the
        // future.
        Assert.Equal(2, acc.PetCollection.Dungeons[DungeonType.Pet_Shadow].Progress);
        Assert.True(acc.NextFreePetDungeon > DateTime.Now);
    }

    // A request body keyed by an enum, as Serialize writes it, reads back with its numbers under any culture.
    [Fact]
    public void Request_bodies_read_enum_keys_and_invariant_numbers_under_a_comma_culture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so a parse bound to the current culture
        // would misread 1.5.
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
        try
        {
            // The body is a list of single-key objects keyed by enum name, read back into a
            // dictionary.
            var read = TorleLix.Remote.Data.RemoteBaseClass.Deserialize<Dictionary<Skilltype, decimal>>("""[{"Strength": 1.5}]""");
            Assert.Equal(1.5m, read![Skilltype.Strength]);
        }
        finally
        {
            // Restores the culture even when an assertion failed, since CurrentCulture belongs to
            // the thread and other tests may run on it.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
