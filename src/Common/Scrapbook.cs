/*
 * Keeps the account's scrapbook collection, decoded from the server's URL-safe base64 bitset in
 * which bits 1 to 800 mark monsters and later bits mark items. UpdateScrapbook walks every bit,
 * most significant first, and puts set monster bits into one set. Item bits go to
 * ScrapbookCatalogue.At, which turns a bit position into a ScrapbookIdent through a table of
 * sections. The catalogue also precomputes every ident it can produce, so CountMissing counts only
 * items the bitset could record. Count and Progress are set and read apart from the decoded sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common
{
    public class Scrapbook : GameElement
    {
        public const int MAX_COUNT = 2396;
        private int count;
        public const int MonsterCount = 800;
        /// <summary>
        /// Both sets are replaced wholesale by each UpdateScrapbook that passes the level check.
        /// They are exposed read-only through Items and Monsters.
        /// </summary>
        private readonly HashSet<ScrapbookIdent> _items = new();
        private readonly HashSet<int> _monsters = new();

        public Scrapbook(Account acc) : base("Scrapbook", acc, LogSource.Account)
        {
        }

        public bool Exists {get; set;}

        public IReadOnlyCollection<ScrapbookIdent> Items => _items;
        public IReadOnlyCollection<int> Monsters => _monsters;

        public int Count
        {
            get => count;
            set
            {
                // Raises the change notifications only when the value actually changes. Without an
                // account, the value is stored silently.
                if (count != value)
                {
                    count = value;
                    Account?.NotifyPropertyChanged("Album");
                    Account?.NotifyPropertyChanged("AlbumString");
                }
            }
        }

        /// <summary>
        /// Percentage of MAX_COUNT computed from Count, not from the decoded sets; a Count of 1198
        /// gives 50.0.
        /// </summary>
        public double Progress => Count / (double)MAX_COUNT * 100.0;
        /// <summary>
        /// The last raw string accepted by UpdateScrapbook, kept as given before decoding.
        /// </summary>
        public string rawScrapbook;

        public bool HasMonster(int monsterId)
        {
            // Ids outside 1 to 800 are reported as owned, so callers never treat them as missing.
            if (monsterId < 1 || monsterId > MonsterCount)
                return true;
            return _monsters.Contains(monsterId);
        }

        public bool HasItem(ScrapbookIdent ident) => _items.Contains(ident);

        /// <summary>
        /// Counts items whose ident the catalogue can hold but the decoded set lacks. Items without
        /// an ident, or with one the catalogue never produces, are not counted.
        /// </summary>
        public int CountMissing(IEnumerable<Item> items) => items.Count(item =>
        {
            if (item.ScrapbookIdent is ScrapbookIdent ident
                && ScrapbookCatalogue.CanHold(ident))
                return !_items.Contains(ident);
            return false;
        });

        public bool UpdateScrapbook(string raw)
        {
            // Accounts below level 10 leave all state untouched and report no change. With no
            // account, the update proceeds.
            if (Account != null && Account.Level < 10)
                return false;
            Exists = true;
            rawScrapbook = raw;

            // The bitset holds two streams, one for monsters and one for items.
            // Monsters take the first 800 bits, since there are only 800 monsters.
            // The ScrapbookCatalogue derives an item ident from each later set bit.
            byte[] bytes = Convert.FromBase64String(
                raw.Replace("-", "+").Replace("_", "/"));

            // Decoding fills fresh sets so the old ones stay intact until the comparison below.
            // The Replace calls above turn URL-safe base64 into the standard alphabet. Malformed
            // input makes FromBase64String throw before the sets are replaced.
            var monsters = new HashSet<int>();
            var items = new HashSet<ScrapbookIdent>();
            // Bit positions are 1-based because the counter is incremented before each test. The
            // highest bit of the first byte is position 1, so a first byte of 0x80 records monster
            // 1.
            int globalBit = 0;
            foreach (byte current in bytes)
            {
                // Walks each byte from its highest bit (128) down to its lowest.
                for (int mask = 1 << 7; mask > 0; mask >>= 1)
                {
                    globalBit++;

                    if ((current & mask) != 0)
                    {
                        // Positions 801 and up go to the catalogue, and those it maps to no ident
                        // are dropped.
                        if (globalBit <= 800)
                            monsters.Add(globalBit);
                        else if (ScrapbookCatalogue.At(globalBit) is ScrapbookIdent ident)
                            items.Add(ident);
                    }
                }
            }

            // Compared before the replacement so the return value reports whether either monsters
            // or items changed.
            bool changed = !_monsters.SetEquals(monsters) || !_items.SetEquals(items);
            _monsters.Clear();
            _monsters.UnionWith(monsters);
            _items.Clear();
            _items.UnionWith(items);
            return changed;
        }
    }

    /// <summary>
    /// The game's Scrapbook visual for items is indexed using Four values
    /// </summary>
    public readonly record struct ScrapbookIdent(
    /// <summary>
    /// The section the item is from.
    /// An item with slot = 0 indicates that this item is a consumable.
    /// </summary>
    int Slot,
    /// <summary>
    /// The visual model of this item. This differs between items and consumables
    /// </summary>
    int Model,
    /// <summary>
    /// The item color
    /// </summary>
    int Color,
    /// <summary>
    /// The item class (not set for consumables)
    /// </summary>
    int Class)
    {
        public override string ToString()
        {
            // Class 0 drops the class suffix: Slot 8, Model 3, Color 1, Class 0 gives "itm8_3_1",
            // while Class 2 would give "itm8_3_1_2".
            return 0 == Class ? $"itm{Slot}_{Model}_{Color}" : $"itm{Slot}_{Model}_{Color}_{Class}";
        }
    }

    /// <summary>
    /// The game does not give us any item idents for whatever files hold information about items. It only gives us bits, with which to update the scrapbook
    /// </summary>
    internal static class ScrapbookCatalogue
    {
        /// <summary>
        /// First item bit, directly after the 800 monster bits. LastPosition is exclusive.
        /// </summary>
        public const int FirstPosition = 801;
        public const int LastPosition = 4225;
        /// <summary>
        /// Epic models are numbered from here, and a non-epic ident reaching this model is
        /// discarded.
        /// </summary>
        private const int EpicModelStart = 50;

        public static bool CanHold(ScrapbookIdent ident)
        {
            return sHoldable.Contains(ident);
        }

        /// <summary>
        /// Each section's Floor is the exclusive end of that section; its start is the previous
        /// Floor, or 801 for the first. Position 900 is below 1011 on the first pass, giving
        /// relative 100 in section 0. Position 1011 moves the base to 1011 and lands at relative 1
        /// in section 1.
        /// </summary>
        public static ScrapbookIdent? At(int position)
        {
            if (position < FirstPosition || position >= LastPosition)
                return null;

            int sectionBase = FirstPosition;
            for (int i = 0; i < sSections.Length; i++)
            {
                var (floor, slot, itemClass, reserves) = sSections[i];
                if (position >= floor)
                {
                    sectionBase = floor;
                    continue;
                }
                return File(position - sectionBase + 1, i, slot, itemClass, reserves);
            }
            return null;
        }
        private static ScrapbookIdent? File(int relative, int section, int slot, int itemClass, bool reserves)
        {
            // Relatives 10 and 11 of a section marked Reserves carry no ident.
            if (reserves && relative is 10 or 11)
                return null;

            // Odd table indexes are epic sections, so the table alternates normal and epic
            // entries.
            bool isEpic = (section % 2) == 1;
            // Epic and slot-10 items always get color 1. Other items cycle through colors 1 to 5
            // every five positions; for example, relative 7 gives 2 and relative 10 gives 5.
            int color = (slot == 10 || isEpic)
                              ? 1
                              : ((relative % 10) is var r && r < 6
                                 ? (r == 0 ? 5 : (relative % 10))
                                 : (relative % 10) - 5);
            // Epic models count from 50, so relative 1 gives model 50. Slot 10 uses the relative
            // itself, and other slots advance one model per five colors.
            int model = isEpic
                                  ? relative + EpicModelStart - 1
                                  : (slot == 10)
                                        ? relative
                                        : (relative + 4) / 5;      // 11 → 3, 12 → 3, 13 → 3, 14 → 3, 15 → 3, 16 → 4

            // Keeps non-epic models below the epic range. In the slot-10 section that starts at
            // 1251, relative 50 would give model 50, so it is dropped.
            if (!isEpic && model >= EpicModelStart)
                return null;

            return new ScrapbookIdent(Slot: slot, Model: model, Color: color,
                                      Class: itemClass);
        }

        /// <summary>
        /// Enumerates every item position to collect all idents the catalogue can produce. CanHold
        /// relies on this set.
        /// </summary>
        private static HashSet<ScrapbookIdent> Build()
        {
            var set = new HashSet<ScrapbookIdent>();
            for (int p = FirstPosition; p < LastPosition; p++)
                if (At(p) is { } ident)
                    set.Add(ident);
            return set;
        }

        /// <summary>
        /// Per section, Floor is the exclusive end position, Slot and Class go into the ident, and
        /// Reserves triggers the skip in File. Entries must stay in ascending Floor order for At's
        /// scan to work.
        /// </summary>
        private static readonly (int Floor, int Slot, int Class, bool Reserves)[] sSections =
        [( 1011, 8, 0, false  ),
         ( 1051, 8, 0, false  ),
         ( 1211, 9, 0, false  ),
         ( 1251, 9, 0, false  ),
         ( 1325, 10, 0, false ),
         ( 1365, 10, 0, false ),

         ( 1665, 1, 1, false  ),
         ( 1705, 1, 1, false  ),
         ( 1805, 2, 1, false  ),
         ( 1845, 2, 1, false  ),
         ( 1945, 3, 1, false  ),
         ( 1985, 3, 1, true   ),
         ( 2085, 4, 1, false  ),
         ( 2125, 4, 1, true   ),
         ( 2225, 5, 1, false  ),
         ( 2265, 5, 1, true   ),
         ( 2365, 6, 1, false  ),
         ( 2405, 6, 1, true   ),
         ( 2505, 7, 1, false  ),
         ( 2545, 7, 1, true   ),

         ( 2645, 1, 2, false  ),
         ( 2685, 1, 2, false  ),
         ( 2785, 3, 2, false  ),
         ( 2825, 3, 2, true   ),
         ( 2925, 4, 2, false  ),
         ( 2965, 4, 2, true   ),
         ( 3065, 5, 2, false  ),
         ( 3105, 5, 2, true   ),
         ( 3205, 6, 2, false  ),
         ( 3245, 6, 2, true   ),
         ( 3345, 7, 2, false  ),
         ( 3385, 7, 2, true   ),

         ( 3485, 1, 3, false  ),
         ( 3525, 1, 3, false  ),
         ( 3625, 3, 3, false  ),
         ( 3665, 3, 3, true   ),
         ( 3765, 4, 3, false  ),
         ( 3805, 4, 3, true   ),
         ( 3905, 5, 3, false  ),
         ( 3945, 5, 3, true   ),
         ( 4045, 6, 3, false  ),
         ( 4085, 6, 3, true   ),
         ( 4185, 7, 3, false  ),
         ( 4225, 7, 3, true   )];

        /// <summary>
        /// Static initializers run in textual order, so this field must stay after sSections. Build
        /// reads that table and would fail if it were still null.
        /// </summary>
        private static readonly HashSet<ScrapbookIdent> sHoldable = Build();
    }
}
