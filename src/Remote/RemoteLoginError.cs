namespace TorleLix.Remote;

/// <summary>
/// Failed remote logins of one user from one IP.
/// </summary>
public class RemoteLoginError
{
    public string? User { get; set; }
    public string IP { get; set; } = "";
    public string Port { get; set; } = "";
    public int TryCount { get; set; }
    public DateTime LastTry { get; set; }
}
