namespace TorleLix.Api;

/// <summary>The services of the maker's API (see <see cref="TorleLixApiClient"/>).</summary>
public static class TorleLixApi
{
    public static ApiErrorService Errors { get; } = new();

    public static ApiMailService Mail { get; } = new();

    public static RemoteResourceCache Resources { get; } = new();

    public static ApiUpdateService Updates { get; } = new();
}
