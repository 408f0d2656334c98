/*
 * Lists the server regions and maps each one to a short code and a display name through two switch
 * expressions. GetServerInformation's entries find their region by comparing the list's raw
 * country field with GetCountryCode. This means a region's code must match that field exactly, or
 * the entry falls back to SpecialServer. Any value outside the enum makes either method throw
 * SwitchExpressionException.
 */
using System.Runtime.CompilerServices;

namespace TorleLix.Common;

/// <summary>
/// SpecialServer is declared first, so it is the default value, which both
/// GameServerInformation.Country and the Server constructor fall back to.
/// </summary>
public enum ServerCountry
{
    SpecialServer,
    Beta,
    Europe,
    Fused,
    International,
    Deutschland,
    France,
    Hungary,
    CzechRep,
    USA,
    GreatBritain,
    UAE,
    Mexico,
    Turkey,
    Sweden,
    Spain,
    Slowakia,
    Russia,
    Rumania,
    Portugal,
    Poland,
    Netherlands,
    Japan,
    Italy,
    India,
    Denmark,
    Canada,
    Greece,
    Chile,
    Brazil
}

public static class ServerCountryExtensions
{
    /// <summary>
    /// Codes are compared with RawCountry in GameServerInformation.Country. Beta's code is a full
    /// host name rather than a two-letter code. If two values shared a code, the one declared first
    /// would win.
    /// </summary>
    public static string GetCountryCode(this ServerCountry country) => (country switch
    {
        ServerCountry.SpecialServer => "nvm",
        ServerCountry.Beta => "beta.sfgame.net",
        ServerCountry.Europe => "eu",
        ServerCountry.Fused => "fu",
        ServerCountry.International => "xx",
        ServerCountry.Deutschland => "de",
        ServerCountry.France => "fr",
        ServerCountry.Hungary => "hu",
        ServerCountry.CzechRep => "cz",
        ServerCountry.USA => "us",
        ServerCountry.GreatBritain => "gb",
        ServerCountry.UAE => "ae",
        ServerCountry.Mexico => "mx",
        ServerCountry.Turkey => "tr",
        ServerCountry.Sweden => "se",
        ServerCountry.Spain => "es",
        ServerCountry.Slowakia => "sk",
        ServerCountry.Russia => "ru",
        ServerCountry.Rumania => "ro",
        ServerCountry.Portugal => "pt",
        ServerCountry.Poland => "pl",
        ServerCountry.Netherlands => "nl",
        ServerCountry.Japan => "jp",
        ServerCountry.Italy => "it",
        ServerCountry.India => "in",
        ServerCountry.Denmark => "dk",
        ServerCountry.Canada => "ca",
        ServerCountry.Greece => "gr",
        ServerCountry.Chile => "cl",
        ServerCountry.Brazil => "br",
        _ => throw new SwitchExpressionException(country)
    });

    /// <summary>
    /// Adding an enum value needs a case in both switches, or calls with that value throw.
    /// </summary>
    public static string GetRegionName(this ServerCountry country) => (country switch
    {
        ServerCountry.SpecialServer => "Special Server",
        ServerCountry.Beta => "Beta",
        ServerCountry.Europe => "Europe",
        ServerCountry.Fused => "Fused",
        ServerCountry.International => "International",
        ServerCountry.Deutschland => "Deutschland",
        ServerCountry.France => "France",
        ServerCountry.Hungary => "Hungary",
        ServerCountry.CzechRep => "Czech Republic",
        ServerCountry.USA => "United States of America",
        ServerCountry.GreatBritain => "Great Britain",
        ServerCountry.UAE => "United Arabian Emirates",
        ServerCountry.Mexico => "Mexico",
        ServerCountry.Turkey => "Turkey",
        ServerCountry.Sweden => "Sweden",
        ServerCountry.Spain => "Spain",
        ServerCountry.Slowakia => "Slowakia",
        ServerCountry.Russia => "Russia",
        ServerCountry.Rumania => "Rumania",
        ServerCountry.Portugal => "Portugal",
        ServerCountry.Poland => "Poland",
        ServerCountry.Netherlands => "Netherlands",
        ServerCountry.Japan => "Japan",
        ServerCountry.Italy => "Italy",
        ServerCountry.India => "India",
        ServerCountry.Denmark => "Denmark",
        ServerCountry.Canada => "Canada",
        ServerCountry.Greece => "Greece",
        ServerCountry.Chile => "Chile",
        ServerCountry.Brazil => "Brazil",
        _ => throw new SwitchExpressionException(country)
    });
}
