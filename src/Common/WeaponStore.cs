/*
 * Buys a mannequin from the weapon shop when the setting allows it and the shop offers one. It
 * first frees a bag slot, then checks affordability, saving toward the price when short, and
 * finally buys the mannequin and equips it straight from the bag slot it landed in.
 */
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common
{
    public sealed class WeaponStore : Shop
    {
        private Account account;

        public WeaponStore(Account acc, List<string> data) : base("WeaponStore", acc, data)
        {
            account = acc;
        }

        protected override bool IsWeaponStore => true;

        public void BuyMannequin()
        {
            if (!Settings.BuyMannequin)
            {
                return;
            }

            (ShopPosition shopPosition, Item? mannequin) = GetItems(ItemType.Mannequin).FirstOrDefault();
            if (mannequin is null)
            {
                return;
            }

            // A free bag slot is needed to receive the purchase; if none can be made, the method
            // warns and stops.
            if (Bag.MakeFreeSlot() is null)
            {
                Warn(Resources.inventarVollMannequin);
                return;
            }

            double price = mannequin.SellPrice;
            // When the price can't be afforded, a SpecialItem savings goal is recorded for the
            // full price and nothing is bought.
            if (!account.CanAfford(price, MoneyUsage.SpecialItem))
            {
                account.SaveMoney(MoneyUsage.SpecialItem, price, string.Format(Resources.LogSavingForMannequin, price));
                return;
            }

            // The empty property pattern matches only a non-null result, so a failed purchase
            // returns here.
            if (Buy(shopPosition, inventoryUnderworldSafe: true) is not
                {
                    } bagPosition)
            {
                return;
            }

            Info(Resources.MannequinBought);
            // The bag position returned by the purchase is used to equip the mannequin that was
            // just bought.
            account.Send(new EquipCommand(bagPosition, mannequin));
        }

        public override string ToString()
        {
            return TorleLix.Properties.Resources.Waffenladen;
        }
    }
}
