/*
 * Bit and hex helpers: reverse a BitArray in place, turn a hex string into bytes, and read a run
 * of bits as a number.
 */
using System;
using System.Collections;

namespace CALTANOR.Utilities
{
    public class BinaryHelper
    {
        public static void ReverseBitArray(BitArray bitArray)
        {
            int length = bitArray.Length;
            int mid = (length / 2);

            for (int i = 0; i < mid; i++)
            {
                bool bit = bitArray[i];
                bitArray[i] = bitArray[length - i - 1];
                bitArray[length - i - 1] = bit;
            }
        }


        /// <summary>
        /// Uses two characters per byte, so "0AFF" gives 0x0A, 0xFF; an odd last character is
        /// dropped, and non-hex text throws.
        /// </summary>
        public static byte[] HexadecimalStringToByteArray(string input)
        {
            int outputLength = input.Length / 2;

            var output = new byte[outputLength];

            for (var i = 0; i < outputLength; i++)
            {
                var hexString = input.Substring(i * 2, 2);
                output[i] = Convert.ToByte(hexString, 16);
            }

            return output;
        }

        /// <summary>
        /// The copied bits are reversed so that source[offset] becomes the most significant bit:
        /// bits 1,0,1,1 read as 11. More than 32 bits makes CopyTo throw.
        /// </summary>
        public static long GetTagData(BitArray source, int offset, int length)
        {
            BitArray cn_bit_array = new BitArray(length);

            for (int i = offset; i < (offset + length); i++)
            {
                cn_bit_array[i - offset] = source[i];
            }

            ReverseBitArray(cn_bit_array);

            int[] aint = new int[1];

            cn_bit_array.CopyTo(aint, 0);

            long num = aint[0];

            return num;

        }
    }
}
