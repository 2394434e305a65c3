/*
 * String helpers: one clamps a substring to the end of the input, and the other parses the leading
 * run of digits.
 */
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal static class MethodExtension
    {
        public static string SubStringForJS(this string input, int startIndex, int length)
        {
            string result = string.Empty;
            // "abcdef" with start 4 and length 10 gives "ef", while a start past the end still
            // throws.
            if (startIndex + length >= input.Length)
            {
                result = input.Substring(startIndex, input.Length - startIndex);
            }
            else
            {
                result = input.Substring(startIndex, length);
            }

            return result;
        }

        public static int ParseForJS(this string input)
        {
            int result = 0;
            var chars = input.ToArray();
            int i = 0;
            for (; i < chars.Length; i++)
            {
                if (!char.IsDigit(chars[i]))
                    break;
            }
            // "12px" gives 12. With no leading digit, the empty prefix makes int.Parse throw, so
            // "-5" fails.
            result = int.Parse(input.Substring(0, i), System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }
    }
}
