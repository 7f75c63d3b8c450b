/*
 * Holds one lazily created cache that maps integer keys to lists of SlotArea, and gives the
 * BaseCache base the key byte 2.
 */
using System.Collections.Generic;
using Obravel.Cache.Base;
using Obravel.Probability.Common.Types;

namespace Obravel.Probability.CAL.Models
{
    /// <summary>
    /// Cache object that keeps basic item keys 
    /// </summary>
    public class BaseItemProbabilityCache : BaseCache<int, List<SlotArea>>
    {
        private static BaseItemProbabilityCache _instance;

        protected override byte Key { get { return 2; } }

        public static BaseItemProbabilityCache Instance
        {
            // The instance is created on first access, and every later call returns that same
            // object.
            get { return _instance ?? (_instance = new BaseItemProbabilityCache()); }
        }
    }
}
