/*
 * Converts between byte arrays and unsigned integers in little-endian order, and parses floats
 * with logging and a fallback value.
 */
using System;

namespace RennoRen
{
    class NumericUtils
    {
        public static uint arrayToInt(byte[] array)
        {
            return NumericUtils.arrayToInt(array, 0);
        }

        public static uint arrayToInt(byte[] array, int start)
        {
            // The byte at start is the least significant: {0x01,0x02,0x03,0x04} gives 0x04030201.
            // Index start+3 must lie inside the array.
            return (uint)array[start] + (((uint)array[start + 1]) << 8) + (((uint)array[start + 2]) << 16) + (((uint)array[start + 3]) << 24);
        }

        public static void uintToArray(uint value, byte[] array, int start)
        {
            array[start] = (byte)value;
            array[start + 1] = (byte)(value >> 8);
            array[start + 2] = (byte)(value >> 16);
            array[start + 3] = (byte)(value >> 24);
        }

        public static ushort arrayToShort(byte[] array, int start)
        {
            return (ushort)(array[start] + (((ushort)array[start + 1]) << 8));
        }

        public static float stringToFloat(String value, float defValue)
        {
            float val;
            try
            {
                // float.Parse follows the current culture. Null or malformed text lands in the
                // catch, is logged, and yields defValue.
                val = float.Parse(value);
            }
            catch (Exception E)
            {
                Logger.log.Error(E.Message, E);
                Logger.log.Error(E.StackTrace);

                val = defValue;
            }
            return val;
        }
    }
}
