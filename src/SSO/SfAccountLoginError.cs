/*
 * Plain holder that pairs an error message with a numeric code.
 */
namespace TorleLix.SSO;

public sealed class SfAccountLoginError
{
    public string Message { get; set; }
    public int Code { get; set; }
}
