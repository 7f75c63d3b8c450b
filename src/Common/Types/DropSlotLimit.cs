/*
 * Optional slot-area limit; SlotArea.HasLimit treats a null Limit as absent.
 */
namespace Obravel.Probability.Common.Types
{
    public class DropSlotLimit
    {
        public int? Limit { get; set; }
    }
}
