/*
 * Converts between byte arrays and hexadecimal text in which the byte order is reversed, while
 * each byte still shows its high digit first. For example, {0x01, 0xAB} becomes "AB01", and "AB01"
 * becomes {0x01, 0xAB} again. Output uses upper-case digits, and input accepts either case.
 */
using System;

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Помогает в обратной шестнадцатиричной нотации, при которой старший разряд пишется правее младшего.
    /// </summary>
    public static class ReverseHex
    {
        /// <summary>
        /// Получить шестнадцатиричное представление для массива байтов в обратной нотации
        /// </summary>
        public static String FromByteArray(Byte[] bytes)
        {
            var chars = new char[bytes.Length * 2];

            int pos = 0;
            // Walks the bytes from last to first, so the last byte becomes the first two
            // characters.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                int b = bytes[i];
                // The high four bits come before the low four bits: 0xAB gives 'A' and then 'B'.
                chars[pos++] = hexDigits[b >> 4];
                chars[pos++] = hexDigits[b & 0xF];
            }

            return new String(chars);
        }

        /// <summary>
        /// Получить массив байтов, соответствующий строке chars в обратной нотации.
        /// </summary>
        public static Byte[] ToByteArray(String chars)
        {

            // Every byte needs exactly two characters.
            if ((chars.Length % 2) == 1)
                throw new InvalidOperationException("Шестнадцатиричная строка должна иметь четное количество символов.");

            byte[] bytes = new Byte[chars.Length / 2];

            // Fills the array from the end, so the first character pair becomes the last byte.
            int pos = bytes.Length - 1;
            for (int i = 0; i < chars.Length; i += 2)
            {
                int hi = FromHex(chars[i]) << 4;
                byte lo = FromHex(chars[i + 1]);
                bytes[pos--] = (byte)(hi + lo);
            }

            return bytes;
        }

        static char[] hexDigits = {
     '0', '1', '2', '3', '4', '5', '6', '7',
     '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        static byte FromHex(char c)
        {
            // Range checks accept only 0-9, A-F and a-f; every other character throws.
            if (c < '0')
                throw new InvalidOperationException("Значение должно быть шестнадцатиричной цифрой.");
            else if (c <= '9')
                return (byte)(c - '0');
            else if (c < 'A')
                throw new InvalidOperationException("Значение должно быть шестнадцатиричной цифрой.");
            else if (c <= 'F')
                return (byte)(c - 'A' + 10);
            else if (c < 'a')
                throw new InvalidOperationException("Значение должно быть шестнадцатиричной цифрой.");
            else if (c <= 'f')
                return (byte)(c - 'a' + 10);
            else
                throw new InvalidOperationException("Значение должно быть шестнадцатиричной цифрой.");
        }
    }
}
