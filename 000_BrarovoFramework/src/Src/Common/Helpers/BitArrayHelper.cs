using System.Collections;

namespace Brarovo.Framework.Src.Common.Helpers
{
    public static class BitArrayHelper
    {
        /// <summary>
        /// Returns a new array with the bits in the opposite order; the source is left as it is.
        /// </summary>
        public static BitArray Reverse(BitArray bits)
        {
            var reversed = new BitArray(bits.Count);
            for (int i = 0; i < bits.Count; i++)
            {
                reversed[bits.Count - 1 - i] = bits[i];
            }
            return reversed;
        }
    }
}
