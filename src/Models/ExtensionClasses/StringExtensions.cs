/*
 * Adds a Base64 check for strings.
 */
using System;

namespace Models.ExtensionClasses
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text is valid Base64.
        /// </summary>
        public static bool IsBase64(this string text)
        {
            // A length that is not a multiple of 4 is rejected without parsing, as with "abc". A
            // null text throws here.
            if (text.Length % 4 != 0) return false;
            try
            {
                Convert.FromBase64String(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
