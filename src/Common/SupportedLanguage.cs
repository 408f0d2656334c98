using System.Collections.ObjectModel;
using System.Globalization;

namespace TorleLix.Common;

/// <summary>
///     The BCP 47 language codes Master Framework Bot ships a translation for. Neutral German is
///     the fallback for unsupported codes.
/// </summary>
public static class SupportedLanguage
{
    /// <summary>The neutral German culture, used as the fallback.</summary>
    public const string Neutral = "de";

    /// <summary>
    /// Order here has no effect on display, because the Sorted methods reorder it. Entries must be
    /// codes CultureInfo accepts, or ToCulture throws.
    /// </summary>
    public static readonly IReadOnlyList<string> All
        = new ReadOnlyCollection<string>([
            "cs",
            Neutral,
            "en",
            "es",
            "fr",
            "hu",
            "it",
            "pl",
            "pt",
            "ru",
            "tr"
        ]);

    /// <summary>
    /// Matching is ordinal and case-sensitive, so "EN" or "en-US" are unsupported. Effective then
    /// returns Neutral for them. Null is unsupported rather than an error.
    /// </summary>
    public static bool IsSupported(string? code)
        => code is not null && All.Contains(code);

    /// <summary>
    ///     The language a bot should effectively use: the configured code if it is supported,
    ///     otherwise the neutral-German fallback.
    /// </summary>
    public static string Effective(string configured)
        => IsSupported(configured) ? configured : Neutral;

    /// <summary>
    /// The CultureInfo constructor throws CultureNotFoundException for unknown codes; the Sorted
    /// methods pass only entries of All.
    /// </summary>
    public static CultureInfo ToCulture(string code)
        => new(code);

    /// <summary>All supported languages, sorted by their native name.</summary>
    public static IReadOnlyList<CultureInfo> SortedByNativeName()
        => All.Select(ToCulture)
              .OrderBy(culture => culture.NativeName, StringComparer.CurrentCulture)
              .ToList();

    /// <summary>All supported languages, sorted by their display name.</summary>
    public static IReadOnlyList<CultureInfo> SortedByDisplayName()
        => All.Select(ToCulture)
              .OrderBy(culture => culture.DisplayName, StringComparer.CurrentCulture)
              .ToList();
}
