/*
 * Emptiness checks that accept null, byte-array joining and hex parsing.
 */
using System.Collections.Generic;

namespace Lanvevo.AntiMalware.Shared.Extensions
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static byte[] Combine(this byte[] first, byte[] second)
        {
            // Either array being null throws; the result holds first, then second.
            var result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }

        public static int HexToInt(this string hex)
        {
            // A 0x prefix is accepted, and eight-digit values wrap: FF gives 255, FFFFFFFF gives
            // -1.
            return System.Convert.ToInt32(hex, 16);
        }
    }
}
