/*
 * Runs one account's HTTP traffic with the game webshop: it periodically claims a free mushroom
 * article and redeems coupon codes. ClaimFreeMushroom checks a per-account timer and a
 * process-wide timer, registers the server with setServer, and reads the catalog through
 * FetchFreeArticle. It then checks out the article whose SKU is FREE and reschedules both timers
 * from the article's cooldown. RedeemCoupon runs one coupon at a time through a static semaphore
 * and a shared earliest-next-time, and SendCoupon does the POST and reads the answer. Every
 * request goes through one static HttpClient built in the static constructor, and the classes at
 * the end are the JSON shapes of the two responses.
 */
using TorleLix.Common;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace TorleLix.Common;

public class WebShopTasker : Tasker
{
    private Account ann;

    public WebShopTasker(Account acc) : base(acc, LogSource.Shop) => ann = acc;
    /// <summary>
    /// Shared by every instance and by both the webshop and coupon paths; it is created once in the
    /// static constructor.
    /// </summary>
    private static readonly HttpClient httpClient;
    /// <summary>
    /// Process-wide earliest time at which any account may attempt the free mushroom. It starts a
    /// random number of minutes after type initialization, between the global min and max wait
    /// settings.
    /// </summary>
    private static DateTime NextMushroomCollectGlobal =
        DateTime.Now.AddMinutesRandom(GlobalSettings.Settings.CollectFreeMushroomMinWait,
                                      GlobalSettings.Settings.CollectFreeMushroomMaxWait);

    /// <summary>
    /// Guards reads and writes of NextMushroomCollectGlobal, because accounts on different threads
    /// share it.
    /// </summary>
    private static readonly Lock collectSync = new();

    /// <summary>
    /// Holds only codes that redeemed successfully on this instance, so a repeat of one of them
    /// returns success without a request.
    /// </summary>
    private readonly HashSet<string> UsedCoupons = [];

    // serialize coupon requests and keep some distance between two of them
    private static readonly SemaphoreSlim CouponRedeemGate = new(1, 1);
    /// <summary>
    /// Earliest start of the next coupon POST. SendCoupon sets it after every attempt, and
    /// RedeemCoupon reads it while holding the gate.
    /// </summary>
    internal static DateTime NextCouponRedeemAllowed = DateTime.MinValue;
    internal static string CouponUrl = "https://coupon.playa-games.com/redeem";
    /// <summary>
    /// After each attempt the next one is allowed a random 15 to 20 seconds later; Max is also
    /// quoted in the busy message.
    /// </summary>
    internal static (int Min, int Max) CouponSpacingSeconds = (15, 20);
    /// <summary>
    /// One token covers both sending the request and reading the body, so the whole exchange shares
    /// this limit.
    /// </summary>
    internal static TimeSpan CouponRequestTimeout = TimeSpan.FromSeconds(5);

    static WebShopTasker()
    {
        var ch = new HttpClientHandler()
        {
            AutomaticDecompression = System.Net.DecompressionMethods.All,
            MaxConnectionsPerServer = int.MaxValue
        };
        // The true argument makes the client dispose the handler along with itself.
        httpClient = new(ch, true);
        ch.SetProxy();
    }

    public void ClaimFreeMushroom()
    {
        if (!Settings.CollectFreeMushroom)
            return;

        // A missing home id means there is no character to claim for, so the method quietly skips.
        if (ann.SfHomeId is not string charid)
            return;

        var now = DateTime.Now;
        // The cheap per-account check runs before the shared lock is taken.
        if (NextMushroomCollect > now)
            return;

        // seperate accounts that are on different servers can't collect them
        // at the same time
        lock (collectSync)
        {
            // The check is repeated under the lock. The global slot is then reserved for 60
            // minutes before any network call, so other accounts stay out while this claim runs;
            // if a request below throws, that reservation stays in place.
            if (NextMushroomCollectGlobal > now)
                return;

            NextMushroomCollectGlobal = now.AddMinutes(60);
        }
        // Default retry of 2 to 6 hours for this account, overwritten below whenever the catalog
        // reports a cooldown.
        NextMushroomCollect = now.AddHoursRandom(2, 6);

        // The encoded id is used both in the query string and in the cookie of later requests.
        charid = WebUtility.UrlEncode(charid);
        // Drops an http or https prefix in any letter case, surrounding whitespace and trailing
        // slashes, leaving host and path for the setServer query.
        var addr = ann.Server.Url.Trim()
            .Replace("https://", "", StringComparison.OrdinalIgnoreCase)
            .Replace("http://", "", StringComparison.OrdinalIgnoreCase)
            .TrimEnd('/');

        // this request is important, catalog will not contain the free
        // mushroom without it
        string resp1 = SendWebShopRequest($"setServer?server={addr}&characterid={charid}");
        // Only the literal empty array counts as success; anything else is logged and the claim is
        // abandoned, with the timers left at the values set above.
        if (resp1.Trim() != "[]")
        {
            Warn("Received an unexpected webshop response: " + resp1);
            return;
        }
        var free = FetchFreeArticle(charid);
        if (free is not null)
        {
            // A cooldown means the article is not claimable yet, so the retry lands 30 to 300 s
            // after it ends; for example, 3600 gives 3630 to 3900 s from now.
            if (free.ValidAgainInSeconds is int secs)
            {
                NextMushroomCollect = now.AddSecondsRandom(secs + 30, secs + 300);
            }
            else
            {
                // No cooldown means the article can be claimed. The checkout reply is ignored, and
                // the catalog is read again to learn the new cooldown.
                SendWebShopRequest($"checkout?identifier={free.Identifier}&countrycode=en&affiliatecode=", charid);
                Info("Collected the free mushroom from the WebShop");
                if (FetchFreeArticle(charid)?.ValidAgainInSeconds is int nextSecs)
                {
                    NextMushroomCollect = now.AddSecondsRandom(nextSecs + 30, nextSecs + 300);
                }
            }
        }
        // After any attempt that got this far, found or not, the global timer moves to a random
        // wait from the settings.
        lock (collectSync)
        {
            NextMushroomCollectGlobal =
                now.AddMinutesRandom(
                    GlobalSettings.Settings.CollectFreeMushroomMinWait,
                    GlobalSettings.Settings.CollectFreeMushroomMaxWait);
        }
    }

    /// <summary>
    /// Starts at DateTime.MinValue, so the first call on an account passes this check.
    /// </summary>
    private DateTime NextMushroomCollect;

    /// <summary>
    /// Returns null when the catalog reply is not marked successful or has no catalog; otherwise it
    /// returns the first article whose Sku is exactly FREE, or null.
    /// </summary>
    private static WebShopResponseArticle? FetchFreeArticle(string charId)
    {
        string resp2 = SendWebShopRequest("catalog", charId);
        var catResp = JsonSerializer.Deserialize(
            resp2, SFSerializerContext.Default.WebShopRespone);
        if (catResp?.Success != true || catResp.Catalog is null)
            return null;

        return catResp.Catalog.Articles.FirstOrDefault(article => article.Sku == "FREE");
    }

    /// <summary>
    /// Blocks on the async calls. The cookie is added only when a character id is given, and any
    /// status other than 200 throws, which propagates out of ClaimFreeMushroom.
    /// </summary>
    private static string SendWebShopRequest(
        string endpoint,
        string? charIdForCookie = null)
    {
        string url = $"https://home.sfgame.net/api/shop/{endpoint}";
        var req = SFTools.NewBrowserRequest(HttpMethod.Get, url);
        if (charIdForCookie is not null)
        {
            var text = charIdForCookie;
            req.Headers.Add("Cookie", "characterid=" + text);
        }
        var resp = httpClient.SendAsync(req).GetAwaiter().GetResult();
        if (resp.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception("Could not send request to the webshop");
        }
        return resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
    }

    ///<summary>
    /// Redeems coupons as used by playa-games websites
    /// </summary>
    /// <returns>Weither the redeeming was successfull</returns>
    public async Task<bool> RedeemCoupon(string code) =>
        (await RedeemCoupon(code, Timeout.InfiniteTimeSpan)).Success;

    /// <summary>
    /// Redeems coupons and reports what happened, bounding the time spent
    /// waiting for another coupon request to finish with maxWait
    /// </summary>
    public async Task<(bool Success, string? Reason)> RedeemCoupon(
        string code, TimeSpan maxWait)
    {
        // Without payment info the method fails at once, before touching the gate.
        string? paymentStr = ann.PaymentString;
        if (paymentStr is null)
        {
            return (false, "The webshop payment info isn't known yet");
        }

        // An infinite maxWait maps to DateTime.MaxValue, so the spacing delay below is never
        // refused. Time spent waiting on the gate also counts against this deadline.
        var waitUntil = maxWait == Timeout.InfiniteTimeSpan
            ? DateTime.MaxValue : DateTime.Now + maxWait;

        // With InfiniteTimeSpan the wait has no limit; otherwise it returns false once maxWait
        // elapses.
        if (!await CouponRedeemGate.WaitAsync(maxWait))
        {
            return (false, "Another coupon is being redeemed, try again "
                + $"in {CouponSpacingSeconds.Max} s");
        }
        try
        {
            if (UsedCoupons.Contains(code))
                return (true, null);

            // If the remaining spacing exceeds what is left of the deadline, the call refuses and
            // rounds up, so 12.3 s becomes 13 s. Otherwise it sleeps through the spacing while
            // still holding the gate.
            var left = NextCouponRedeemAllowed - DateTime.Now;
            if (left > TimeSpan.Zero)
            {
                if (left > waitUntil - DateTime.Now)
                {
                    return (false, "Coupons are redeemed one at a time, "
                        + $"try again in {Math.Ceiling(left.TotalSeconds)} s");
                }
                await Task.Delay(left);
            }

            var (success, reason) = await SendCoupon(code, paymentStr);
            if (success)
            {
                UsedCoupons.Add(code);
                Info("Applied coupon code");
            }
            else
            {
                Warn($"Could not redeem coupon code: {reason}");
            }
            return (success, reason);
        }
        finally
        {
            // Runs on every return path and on exceptions, so the gate is always freed.
            CouponRedeemGate.Release();
        }
    }

    private static async Task<(bool Success, string? Reason)> SendCoupon(
        string code, string paymentStr)
    {
        using var req = SFTools.NewBrowserRequest(
            HttpMethod.Post, CouponUrl);
        req.Content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["coupon"] = code,
            ["paymentstring"] = paymentStr,
            ["lang"] = "en"
        });

        // Also cancels the body read, not just the send.
        using var timeout = new CancellationTokenSource(CouponRequestTimeout);
        HttpStatusCode status;
        string body;
        try
        {
            using var response = await httpClient.SendAsync(
                req, timeout.Token);
            status = response.StatusCode;
            body = await response.Content.ReadAsStringAsync(timeout.Token);
        }
        catch (OperationCanceledException
            ) when (timeout.IsCancellationRequested)
        {
            return (false, "The coupon server did not answer within "
                + $"{CouponRequestTimeout.TotalSeconds} s");
        }
        catch (Exception e) when (
            e is HttpRequestException or TaskCanceledException)
        {
            return (false, "Could not reach the coupon server: " + e.Message);
        }
        finally
        {
            // Runs after success, failure, timeout and any other exception, so each attempt pushes
            // the next one back 15 to 20 s.
            NextCouponRedeemAllowed = DateTime.Now.AddSecondsRandom(
                CouponSpacingSeconds.Min, CouponSpacingSeconds.Max);
        }

        CouponRedeemResponse? json;
        try
        {
            // Malformed JSON, including an empty body, becomes null instead of throwing.
            json = JsonSerializer.Deserialize(
                body, SFSerializerContext.Default.CouponRedeemResponse);
        }
        catch (JsonException)
        {
            json = null;
        }

        // Success needs both HTTP 200 and status "ok". Otherwise the server's message is used, or,
        // for example, a non-JSON 503 reply gives "Unexpected answer from the coupon server (HTTP
        // 503)".
        if (status == HttpStatusCode.OK && json?.Status == "ok")
            return (true, null);

        return (false, json?.Message
            ?? $"Unexpected answer from the coupon server (HTTP {(int)status})");
    }
}

public class CouponRedeemResponse
{
    [System.Text.Json.Serialization.JsonPropertyName("status")]
    public string? Status { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("message")]
    public string? Message { get; set; }
}
  public class WebShopRespone
  {
    [System.Text.Json.Serialization.JsonPropertyName("success")]
    public bool Success { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("catalog")]
    public WebShopResponeCatalog? Catalog { get; set; }
  }

  public class WebShopResponeCatalog
  {
    [System.Text.Json.Serialization.JsonPropertyName("articles")]
    public required List<WebShopResponseArticle> Articles { get; set; }
  }

  public class WebShopResponseArticle
  {
    [System.Text.Json.Serialization.JsonPropertyName("identifier")]
    public required string Identifier { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("sku")]
    public required string Sku { get; set; }

    /// <summary>
    /// Null means the article can be claimed now; a number is the remaining cooldown in seconds.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("validAgainInSeconds")]
    public int? ValidAgainInSeconds { get; set; }
  }
