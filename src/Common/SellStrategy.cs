/*
 * Which bag items to sell; PotionTasker sells with UnusedBottle after drinking.
 */
namespace TorleLix.Common;

public enum SellStrategy
{
    LeastValuable,
    MostValuable,
    UnusedBottle,
    LessValuableBoost
}
