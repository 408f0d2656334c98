/*
 * Holds one remote login and its allowed account names; Accounts starts empty.
 */
using System.Collections.Generic;

namespace TorleLix.Common;

public class RemoteUser
{
    public string User { get; set; }
    public string Password { get; set; }
    public List<string> Accounts { get; set; } = [];
}
