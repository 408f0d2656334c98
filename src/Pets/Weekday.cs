namespace TorleLix.Pets;

/// <summary>Numbered as System.DayOfWeek; None lies outside it.</summary>
public enum Weekday
{
    Sunday = 0, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday,
    None = -1
}
