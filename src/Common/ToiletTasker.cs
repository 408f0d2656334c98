using System;
using System.Linq;
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Common
{
    /// <summary>
    /// Class that controls what to do with the toilet.
    /// </summary>
    public sealed class ToiletTasker : Tasker
    {
        private readonly Account _account;

        /// <summary>
        /// Constructor for ToiletTasker.
        /// </summary>
        public ToiletTasker(Account acc)
            : base(acc, LogSource.Tavern)
        {
            _account = acc;
        }

        /// <summary>
        /// Toilet that should be used.
        /// </summary>
        public Toilet Toilet => _account.Toilet;

        /// <summary>
        /// Bag to get items from.
        /// </summary>
        private Bag Bag => _account.Bag;

        /// <summary>
        /// Checks whether something needs to be thrown into the toilet and does it.
        /// </summary>
        public void DoToilet()
        {
            // When the feature is off or the toilet is locked, not even the daily poll is sent.
            if (!(Toilet.IsUnlocked && Settings.Toilet))
            {
                return;
            }
            Toilet.UpdateIfRequired();
            // Flushing comes before the sacrifice check, because a full toilet can still be
            // flushed when no sacrifices are left.
            TryFlushing();
            if (!Toilet.HasSacrificesLeft || Toilet.IsFull)
            {
                // No sacrifices left or toilet is full already
                return;
            }

            // Items that stink are never thrown in.
            var items = Bag.GetDisposableItems(DisposeType.Toilet)
                .Where(kv => !kv.Item2.Stinks)
                .ToList();
            // Prioritize gems
            var gemPosition = items
                .Where(kv => kv.Item2 is Gem)
                .OrderBy(i => i.Item2.SellPrice)
                .Select(i => (BagPosition?) i.Item1)
                .FirstOrDefault();
            if (gemPosition is { } gem && Settings.ToiletPreferGems)
            {
                // Gems are thrown in with checkSell false, so Bag.Sell is not called for their
                // slot.
                ThrowInToilet(gem, false);
                return;
            }
            // Wait until end of day with normal items if preferred
            if (gemPosition == null && Settings.ToiletWaitNonGemUntil23 && _account.Server.CurrentTime.TimeOfDay < new TimeSpan(23, 0, 0))
            {
                // Without a gem, non-gem items wait until 23:00 server time. When a gem exists but
                // gems are not preferred, there is no wait.
                return;
            }
            // Choose item with best price
            if (items
                    .Where(kv => !kv.Item2.isEpic)
                    .OrderBy(item => item.Item2.getCurrentMaxProfit(_account))
                    .Select(item => (BagPosition?) item.Item1)
                    .FirstOrDefault() is { } normalPosition)
            {
                // The item with the lowest current max profit goes first, so the least valuable
                // item is used.
                ThrowInToilet(normalPosition, true);
                return;
            }
            // Rest is epic
            if (_account.Server.CurrentTime.TimeOfDay <= new TimeSpan(23, 0, 0) || !Settings.ToiletSellEpicAfter23)
            {
                // Epic items are used only strictly after 23:00 server time and only when that
                // setting is on.
                return;
            }
            if (items
                    .Where(kv => kv.Item2.isEpic)
                    .OrderBy(i => i.Item2.getCurrentMaxProfit(_account))
                    .Select(i => (BagPosition?) i.Item1)
                    .FirstOrDefault() is { } epicPosition)
            {
                ThrowInToilet(epicPosition, true);
            }
        }

        private void TryFlushing()
        {
            if (!Toilet.IsFull || !Settings.ToiletFlush)
            {
                return;
            }
            // A free bag slot must exist before flushing. Without one the flush is skipped and
            // only a warning is logged, so the toilet stays full until a later call.
            if (Bag.MakeFreeSlot() is { } free)
            {
                // Will be picked up after the flush
                Toilet.Flush();
                if (Settings.ToiletFlushSell)
                {
                    // Sell it
                    var item = Bag[free];
                    // Only an epic item found in the freed slot is sold. Anything else stays in
                    // the bag.
                    if (item?.isEpic == true)
                    {
                        Bag.Sell(free);
                    }
                }
                return;
            }
            // Sadly we cannot do it right now, no space later?
            Warn(Resources.inventarVollFlush);
        }

        private void ThrowInToilet(BagPosition position, bool checkSell = true)
        {
            Toilet.ThrowItemIn(position);
            if (checkSell && Settings.ToiletSell)
            {
                Bag.Sell(position);
            }
            // Flushes right away if this item filled the toilet.
            TryFlushing();
        }
    }
}
