using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CommonModule
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Reads the bits of a range such as "2-4" as one value, the first bit the lowest, so bits
        /// 2 and 4 set give 5.
        /// </summary>
        public static int BitsToInt(BitArray bits, string range)
        {
            int from = int.Parse(range.Split('-')[0]);
            int to = int.Parse(range.Split('-')[1]);
            int value = 0;
            for (int i = to; i >= from; i--)
            {
                value = (value << 1) | (bits[i] ? 1 : 0);
            }
            return value;
        }

        /// <summary>
        /// Reads the byte at index "i", or the bytes of a range "a-b" least significant first, as
        /// one value. With isSigned "true" the value is two's complement over that width, so the
        /// bytes FE FF give -2.
        /// </summary>
        public static int CalculateValueFromBytes(List<byte> bytes, string index, string isSigned, string endianness)
        {
            int from = int.Parse(index.Split('-')[0]);
            int to = index.Contains("-") ? int.Parse(index.Split('-')[1]) : from;
            long value = 0;
            for (int i = to; i >= from; i--)
            {
                value = (value << 8) | bytes[i];
            }
            int width = (to - from + 1) * 8;
            if (isSigned.ToLower() == "true" && (value & (1L << (width - 1))) != 0)
            {
                value -= 1L << width;
            }
            return (int)value;
        }

        public static bool IsBitSet(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Every descendant of type T in the visual tree. T has no DependencyObject constraint, so
        /// loading this class does not need WPF for the other members.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
