namespace TorleLix.Api;

/// <summary>One scrapbook advice; listed in the JSON context only, nothing reads it yet.</summary>
public sealed class ScrapBookAdvice;
