using System.Security.Cryptography;
using System.Text;

namespace TorleLix.Common;

/// <summary>The id of this installation sent with error reports and mails.</summary>
public static class HWID
{
    /// <summary>A GUID (36 characters) hashed from the machine and user name, the same on every call.</summary>
    public static string getHWID()
        => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName))).ToString();
}
