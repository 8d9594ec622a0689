// Stand-in for the outside helper library PSC.UseFul, which can't be had here: only the extension
// methods that QUADARIO.Security calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PSC.UseFul
{
    public static class UseFulExtensions
    {
        /// <summary>
        /// Each selected value in single quotes, joined by commas, for an SQL IN list; an empty
        /// list gives ''.
        /// </summary>
        public static string CommaSeparate<T>(this IEnumerable<T> source, Func<T, object> selector)
        {
            var values = source.Select(t => "'" + Convert.ToString(selector(t), CultureInfo.InvariantCulture).Replace("'", "''") + "'").ToList();
            return values.Count == 0 ? "''" : string.Join(",", values);
        }

        /// <summary>
        /// The selected values joined by commas, without quotes.
        /// </summary>
        public static string CommaSeparateString<T>(this IEnumerable<T> source, Func<T, object> selector)
        {
            return string.Join(",", source.Select(t => Convert.ToString(selector(t), CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the text, as lower-case hex.
        /// </summary>
        public static string AsEncodeMD5(this string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The text without Vietnamese marks: combining marks dropped, đ to d and Đ to D.
        /// </summary>
        public static string AsNonUnicode(this string text)
        {
            var marksLeft = text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(marksLeft.ToArray()).Normalize(NormalizationForm.FormC).Replace('đ', 'd').Replace('Đ', 'D');
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}
