namespace TorleLix.Exceptions;

/// <summary>Thrown when the login of a character through its SSO account fails.</summary>
[Serializable]
public class SsoException : Exception
{
    public SsoException(string message) : base(message) { }
}
