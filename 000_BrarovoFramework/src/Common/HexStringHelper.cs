using System;
using System.Collections;
using System.Text;

namespace Brarovo.Framework.Common
{
    public static class HexStringHelper
    {
        /// <summary>
        /// Four bits a hex digit, in string order, each digit's most significant bit first:
        /// "1" gives 0001 and "A0" gives 1010 0000. A character that is not a hex digit throws
        /// FormatException.
        /// </summary>
        public static BitArray ConvertHexToBitArray(string hex)
        {
            var bits = new BitArray(hex.Length * 4);
            for (int i = 0; i < hex.Length; i++)
            {
                int digit = Convert.ToInt32(hex[i].ToString(), 16);
                for (int bit = 0; bit < 4; bit++)
                {
                    bits[i * 4 + bit] = (digit & (8 >> bit)) != 0;
                }
            }
            return bits;
        }

        public static string ToHexString(byte[] bytes)
        {
            return ToHexString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Two upper-case hex digits a byte, with no separator.
        /// </summary>
        public static string ToHexString(byte[] bytes, int offset, int count)
        {
            var builder = new StringBuilder(count * 2);
            for (int i = offset; i < offset + count; i++)
            {
                builder.Append(bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
