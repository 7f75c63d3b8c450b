using System;

namespace Obravel.Common
{
    public static class CustomRandom
    {
        /// <summary>
        /// A uniformly drawn double in [0, 1); safe to call from several threads.
        /// </summary>
        public static double RandomRange()
        {
            return Random.Shared.NextDouble();
        }
    }
}
