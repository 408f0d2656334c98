namespace TorleLix.Api;

/// <summary>Request of a scrapbook advice; listed in the JSON context only, nothing sends it yet.</summary>
public sealed class ScrapBookAdviceArgs;
