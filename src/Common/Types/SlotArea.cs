/*
 * Describes a slot area: Count units filled from weighted ProbabilityItems, optionally limited.
 * HasLimit needs both DropSlotLimit and its Limit to be non-null.
 */
using System.Collections.Generic;

namespace Obravel.Probability.Common.Types
{
    public class SlotArea
    {
        public int Count { get; set; }

        public List<KeyValuePair<BaseItemIdLevel, double>> ProbabilityItems { get; set; }

        public DropSlotLimit DropSlotLimit { get; set; }

        public bool HasLimit { get { return DropSlotLimit != null && DropSlotLimit.Limit.HasValue; } }
    }
}
