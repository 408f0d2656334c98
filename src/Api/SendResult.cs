namespace TorleLix.Api;

/// <summary>Whether the API accepted a mail, and the error when it did not.</summary>
public sealed record SendResult(bool Delivered, Exception? Error);
