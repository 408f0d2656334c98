// Stand-in for the maker's API, the SSO server, the event schedule, the web shop and coupon hosts
// and the portrait images.
using Microsoft.AspNetCore.Builder;

namespace TorleLix.Stubs;

public sealed class OtherHosts
{
    public void Map(WebApplication web)
    {
    }
}
