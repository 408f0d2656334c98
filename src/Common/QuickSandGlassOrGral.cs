/*
 * Item whose amount is 10 for model 2 and 1 otherwise; model 4 goes to the Gral slot.
 */
namespace TorleLix.Common;

public class QuickSandGlassOrGral : Item
{
    public QuickSandGlassOrGral(long[] data) : base(data)
    {
        Amount = OrigModel == 2 ? 10 : 1;
        if (OrigModel == 4)
        {
            Position = ItemType.Gral;
        }
    }

    public int Amount { get; private set; }
}
