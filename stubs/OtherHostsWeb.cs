// Stand-in for the event schedule (GET get_event_schedule), the web shop (GET api/shop/setServer,
// catalog, checkout, the character in the cookie "characterid"), the coupon host (POST redeem) and
// the portrait images (any GET path ending in .png answers a 1x1 transparent PNG).
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed partial class OtherHosts
{
    /// <summary>The scheduled events; by default one that starts a day after the stand-in.</summary>
    public List<EventSchedule.ScheduledEvent> Events { get; } =
        [new("Stand-in XP event", DateTime.UtcNow.Date.AddDays(1), DateTime.UtcNow.Date.AddDays(2), [EventEffect.ExceptionalXpEvent])];

    /// <summary>The server that setServer chose, by web shop character id.</summary>
    public Dictionary<string, string> ShopServers { get; } = [];

    /// <summary>When the free article can be taken again, by web shop character id.</summary>
    public Dictionary<string, DateTime> FreeArticleTaken { get; } = [];

    /// <summary>Coupon codes the coupon host accepts, each once per payment string.</summary>
    public HashSet<string> Coupons { get; } = ["STANDIN"];

    /// <summary>Redeemed coupons as (payment string, code).</summary>
    public List<(string PaymentString, string Code)> RedeemedCoupons { get; } = [];

    private const string FreeIdentifier = "free-mushroom";

    private void MapWeb(WebApplication web)
    {
        web.MapGet("/get_event_schedule", () => Json(Events));
        web.MapGet("/api/shop/setServer", (string? server, string? characterid) =>
        {
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(characterid))
                return Results.BadRequest();
            lock (ShopServers) ShopServers[characterid] = server;
            return Results.Text("[]", "application/json");
        });
        web.MapGet("/api/shop/catalog", (HttpRequest request) =>
        {
            // The free article is only listed once setServer named a server for the character.
            string? charId = request.Cookies["characterid"];
            var articles = new List<WebShopResponseArticle>();
            lock (ShopServers)
                if (charId is not null && ShopServers.ContainsKey(charId))
                    articles.Add(new() { Identifier = FreeIdentifier, Sku = "FREE", ValidAgainInSeconds = FreeAgainIn(charId) });
            return Json(new WebShopRespone { Success = charId is not null, Catalog = new() { Articles = articles } });
        });
        web.MapGet("/api/shop/checkout", (HttpRequest request, string? identifier) =>
        {
            string? charId = request.Cookies["characterid"];
            lock (ShopServers)
            {
                if (charId is null || identifier != FreeIdentifier || !ShopServers.ContainsKey(charId) || FreeAgainIn(charId) is not null)
                    return Json(new { success = false });
                FreeArticleTaken[charId] = DateTime.UtcNow.AddHours(24);
            }
            return Json(new { success = true });
        });
        web.MapPost("/redeem", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string code = form["coupon"].ToString(), payment = form["paymentstring"].ToString();
            lock (RedeemedCoupons)
            {
                string? error = !Coupons.Contains(code) ? "Unknown coupon code"
                    : RedeemedCoupons.Contains((payment, code)) ? "Coupon code already redeemed"
                    : null;
                if (error is null)
                    RedeemedCoupons.Add((payment, code));
                return Json(new CouponRedeemResponse { Status = error is null ? "ok" : "error", Message = error });
            }
        });
        web.MapGet("/{**path}", (string path) => path.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
            ? Results.Bytes(BlankPng, "image/png")
            : Results.NotFound());
    }

    /// <summary>Seconds until the free article can be taken again, or null when it can be taken now.</summary>
    private int? FreeAgainIn(string charId)
        => FreeArticleTaken.TryGetValue(charId, out var again) && again > DateTime.UtcNow
            ? (int)Math.Ceiling((again - DateTime.UtcNow).TotalSeconds)
            : null;

    /// <summary>A 1x1 transparent RGBA PNG: signature, IHDR, IDAT (one filtered row) and IEND.</summary>
    private static readonly byte[] BlankPng = MakeBlankPng();

    private static byte[] MakeBlankPng()
    {
        using var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", [0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0]);
        using (var pixels = new MemoryStream())
        {
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                z.Write([0, 0, 0, 0, 0]);
            Chunk(png, "IDAT", pixels.ToArray());
        }
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] typeAndData = [.. type.Select(c => (byte)c), .. data];
        png.Write(BigEndian((uint)data.Length));
        png.Write(typeAndData);
        png.Write(BigEndian(Crc32(typeAndData)));
    }

    private static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    private static uint Crc32(byte[] bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
