namespace TorleLix.Pets;

/// <summary>Day is 06:00 to 17:59, Night the rest.</summary>
public enum Daytime
{
    None, Day, Night
}
