namespace TorleLix.Common;

/// <summary>
/// A shield; its block value is the record's armor field.
/// </summary>
public class Shield : Item
{
    public Shield(long[] data) : base(data)
    {
    }
}
