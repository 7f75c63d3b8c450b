namespace Obravel.Probability.Common.Types
{
    public class BaseItemIdLevel
    {
        public int BaseItemId { get; set; }

        /// <summary>
        /// The units one pick adds toward its slot area's Count, as an int.
        /// </summary>
        public string Value { get; set; }
    }
}
