/*
 * Item for raw resources. The constructor puts it in the Resource slot, sets one of three resource
 * types from the model number and gives it a fixed amount of 100, and GetName builds a key from
 * whichever type was set.
 */
using System;

namespace TorleLix.Common;

public class ResourceItem : Item
{
    public ResourceItem(long[] data) : base(data)
    {
        Position = ItemType.Resource;
        // Models other than 17 to 21 leave all three type properties at their default values.
        switch (OrigModel)
        {
            case 17:
                ResType = FortressResourceType.Wood;
                break;
            case 18:
                ResType = FortressResourceType.Stone;
                break;
            case 19:
                UwType = UnderworldResourceType.Souls;
                break;
            case 20:
                BSType = BlacksmithItemType.Arcane;
                break;
            case 21:
                BSType = BlacksmithItemType.Metal;
                break;
        }

        Amount = 100;
    }

    public FortressResourceType ResType { get; set; }
    public UnderworldResourceType UwType { get; set; }
    public BlacksmithItemType BSType { get; set; }
    public int Amount { get; set; }

    public override string GetName()
    {
        // Checked in order fortress, underworld, then blacksmith; model 17, for example, gives
        // "FortressWood".
        if (ResType != FortressResourceType.None)
        {
            return "Fortress" + Enum.GetName(ResType);
        }

        if (UwType != UnderworldResourceType.None)
        {
            return "Underworld" + Enum.GetName(UwType);
        }

        return "Blacksmith" + Enum.GetName(BSType);
    }

    public override string ToString()
    {
        return string.Format(Properties.Resources.ResourceAmount, Amount);
    }
}
