/*
 * Turns a cached key into BaseItemIdLevel results by weighted random draws over each stored
 * SlotArea's ProbabilityItems. If an area has a limit, it first draws Limit items, with repeats
 * allowed, into a smaller pool. GetBaseItemIdLevels then picks from that pool until the parsed
 * Value counts reach the area's Count. TryOpen recurses into any picked item whose BaseItemId is
 * itself a key, so the results come out as one flat, lazy sequence. UpdateCache hands new data to
 * the same shared instance.
 */
using Enyim.Caching;
using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.Probability.CAL.Models;
using Obravel.Probability.Common.Types;
using Obravel.Common;

namespace Obravel.Probability.CAL.Services
{
    public static class BaseItemProbabilityCacheService
    {
        public static bool UpdateCache(IDictionary<int, List<SlotArea>> dictionary, int newVersion, out int count)
        {
           return BaseItemProbabilityCache.Instance.TryUpdate(dictionary, newVersion, out count);
        }

        public static IEnumerable<BaseItemIdLevel> Get(int key, IMemcachedClient cacheClient)
        {
            List<SlotArea> slotAreaList;

            // A key that TryGet does not find gives an empty sequence, not null.
            if (!BaseItemProbabilityCache.Instance.TryGet(key, out slotAreaList, cacheClient))
                yield break;

            foreach (var slotArea in slotAreaList)
            {
                // Weights need not add up to 1, because draws scale against this total.
                var roundedSum = slotArea.ProbabilityItems.Sum(x => x.Value);
                var baseItemIdLevels = GetBaseItemIdLevels(GetLimitedProbabilityItems(slotArea, roundedSum), slotArea);

                foreach (var baseItemIdLevel in baseItemIdLevels.SelectMany(item => TryOpen(cacheClient, item)))
                {
                    yield return baseItemIdLevel;
                }
            }
        }

        private static IEnumerable<BaseItemIdLevel> GetBaseItemIdLevels(IList<KeyValuePair<BaseItemIdLevel, double>> probabilityItems, SlotArea slotArea)
        {
            // The total is computed again over the passed pool, because drawn duplicates change it
            // from the area's full total.
            var roundedSum = probabilityItems.Sum(x => x.Value);

            var counter = 0;

            var baseItemIdLevels = new List<BaseItemIdLevel>();

            // Pool items are taken in order, each once, with counts cut to what is still free. For
            // example, with Count 5 and Values "3" and "4", the first adds 3 and the second is cut
            // to 2.
            if (slotArea.HasLimit)
            {
                foreach (var probabilityItem in probabilityItems)
                {
                    // Value must parse as an int, or int.Parse throws.
                    var itemCount = int.Parse(probabilityItem.Key.Value);
                    itemCount = Math.Min(slotArea.Count - counter, itemCount);

                    if (itemCount > 0)
                    {
                        baseItemIdLevels.Add(probabilityItem.Key);
                        counter += itemCount;
                    }
                }
            }

            // The remaining count is filled by weighted draws, and the last pick is cut so the
            // counter lands exactly on Count.
            while (counter < slotArea.Count)
            {
                var baseItemIdLevel = GetRandomElement(probabilityItems, roundedSum);
                baseItemIdLevels.Add(baseItemIdLevel);

                var itemCount = int.Parse(baseItemIdLevel.Value);
                itemCount = Math.Min(slotArea.Count - counter, itemCount);

                counter += itemCount;
            }

            return baseItemIdLevels;
        }

        private static List<KeyValuePair<BaseItemIdLevel, double>> GetLimitedProbabilityItems(SlotArea slotArea, double sum)
        {
            var result = new List<KeyValuePair<BaseItemIdLevel, double>>();

            // An area without a limit uses every item as the pool.
            if (!slotArea.HasLimit)
                return slotArea.ProbabilityItems.ToList();

            var count = 0;
            // Each draw is independent, so the same item can appear more than once.
            while (count < slotArea.DropSlotLimit.Limit.Value)
            {
                var probabilityItem = GetRandomProbabilityItem(slotArea.ProbabilityItems, sum);
                result.Add(probabilityItem);

                count++;
            }

            return result;

        }

        private static IEnumerable<BaseItemIdLevel> TryOpen(IMemcachedClient cacheClient, BaseItemIdLevel baseItemIdLevel)
        {
            // A picked item that is also a cache key is replaced by that key's own results.
            if (BaseItemProbabilityCache.Instance.ContainsKey(baseItemIdLevel.BaseItemId, cacheClient))
            {
                var baseItemIdLevels = Get(baseItemIdLevel.BaseItemId, cacheClient);

                foreach (var item in baseItemIdLevels)
                {
                    yield return item;
                }
            }
            else
            {
                yield return baseItemIdLevel;
            }
        }

        private static BaseItemIdLevel GetRandomElement(IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs, double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            // This walks the cumulative weights. With weights 2, 3, 5 and a choice of 4, the first
            // is passed (4 > 2, leaving 2), and the second is picked.
            double Choice = RandomRange(0, sum);
            foreach (var keyValuePair in keyValuePairs)
            {
                if (Choice <= keyValuePair.Value)
                {
                    return keyValuePair.Key;
                }

                Choice -= keyValuePair.Value;
            }

            // This is reached only when rounding leaves the choice above the last weight.
            return keyValuePairs[keyValuePairs.Count - 1].Key;
        }

        private static KeyValuePair<BaseItemIdLevel, double> GetRandomProbabilityItem(IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs, double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            // The walk is the same as in GetRandomElement, but it returns the pair with its
            // weight.
            double Choice = RandomRange(0, sum);
            foreach (var keyValuePair in keyValuePairs)
            {
                if (Choice <= keyValuePair.Value)
                {
                    return keyValuePair;
                }

                Choice -= keyValuePair.Value;
            }

            return keyValuePairs[keyValuePairs.Count - 1];
        }

        /// <summary>
        /// Maps r from CustomRandom.RandomRange to min + r*(max-min).
        /// </summary>
        static double RandomRange(double min, double max)
        {
            return (CustomRandom.RandomRange() * (max - min) + min);
        }
    }
}
