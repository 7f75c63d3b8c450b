/*
 * Builds a two-box drop table and loads it into the probability cache as version 1. Then it opens
 * box 1 three times through a memcached client and prints the base item ids from each opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enyim.Caching;
using Obravel.Probability.CAL.Services;
using Obravel.Probability.Common.Types;

namespace Obravel.Probability.CAL.Example
{
    public static class Program
    {
        private static KeyValuePair<BaseItemIdLevel, double> Item(int baseItemId, string value, double weight)
        {
            return new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel { BaseItemId = baseItemId, Value = value }, weight);
        }

        /// <summary>
        /// The limit is wrapped in a DropSlotLimit even when it is null, so SlotArea.HasLimit
        /// decides by Limit alone.
        /// </summary>
        private static SlotArea Slot(int count, int? limit, params KeyValuePair<BaseItemIdLevel, double>[] items)
        {
            return new SlotArea { Count = count, DropSlotLimit = new DropSlotLimit { Limit = limit }, ProbabilityItems = items.ToList() };
        }

        public static void Main()
        {
            // Box 1: 3 units of sword (100) or potions (101, 2 units a pick), 2 units limited to a
            // pool of 1 pick of sword or gem (102), and box 2, which opens into gem or potions.
            var table = new Dictionary<int, List<SlotArea>>
            {
                { 1, new List<SlotArea> { Slot(3, null, Item(100, "1", 1), Item(101, "2", 3)), Slot(2, 1, Item(100, "1", 1), Item(102, "1", 1)), Slot(1, null, Item(2, "1", 1)) } },
                { 2, new List<SlotArea> { Slot(1, null, Item(102, "1", 1), Item(101, "2", 1)) } }
            };

            int count;
            // Version 1 is taken only if the cache holds an older version; count reports the boxes
            // held afterward, here 2.
            BaseItemProbabilityCacheService.UpdateCache(table, 1, out count);
            Console.WriteLine("Loaded " + count + " boxes");

            var cacheClient = new MemcachedClient("127.0.0.1", 11211);
            for (var i = 1; i <= 3; i++)
            {
                // Select defers, so string.Join drives each opening. The client goes to Get so
                // that memcached can hold back drops while a newer version is announced.
                var drops = BaseItemProbabilityCacheService.Get(1, cacheClient).Select(x => x.BaseItemId);
                Console.WriteLine("Opening " + i + ": " + string.Join(", ", drops));
            }
        }
    }
}
