using TorleLix.Common;

namespace TorleLix.Tests;

/// <summary>Password login and logout of an account.</summary>
public class AccountTests
{
    [Fact]
    public void Login_sets_the_session_of_the_stand_in_and_logout_ends_it()
    {
        // A sender that is given up leaves the one client of every other sender working.
        new ServerRequestSender("https://other.game.example").Dispose();
        var acc = Harness.LoginNewAccount("loginuser");

        Assert.True(acc.IsLoggedIn);
        Assert.False(string.IsNullOrEmpty(acc.SessionID));
        Assert.Contains(Harness.StandIn.Game.Received, c => c.Name == "Login" && c.Args[0] == "loginuser");

        acc.logout();
        Assert.False(acc.IsLoggedIn);
    }
}
