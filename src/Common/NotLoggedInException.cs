namespace TorleLix.Exceptions;

/// <summary>Thrown when a request is to be sent for an account that is not logged in.</summary>
[Serializable]
public class NotLoggedInException : Exception
{
    public NotLoggedInException() { }
}
