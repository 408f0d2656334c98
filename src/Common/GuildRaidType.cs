namespace TorleLix.Common;

/// <summary>Guild raids; raid k is the k-th, the names are the sections of the raid resource.</summary>
public enum GuildRaidType
{
    None = 0,
    Raid1, Raid2, Raid3, Raid4, Raid5, Raid6, Raid7, Raid8, Raid9, Raid10, Raid11, Raid12, Raid13,
    Raid14, Raid15, Raid16, Raid17, Raid18, Raid19, Raid20, Raid21, Raid22, Raid23, Raid24, Raid25,
    Raid26, Raid27, Raid28, Raid29, Raid30, Raid31, Raid32, Raid33, Raid34, Raid35, Raid36, Raid37,
    Raid38, Raid39, Raid40, Raid41, Raid42, Raid43, Raid44, Raid45, Raid46, Raid47, Raid48, Raid49,
    Raid50
}
