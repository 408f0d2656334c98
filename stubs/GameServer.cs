// Stand-in for the game server (cmd.php): characters in memory.
using Microsoft.AspNetCore.Builder;

namespace TorleLix.Stubs;

public sealed class GameServer
{
    public void Map(WebApplication web)
    {
    }
}
