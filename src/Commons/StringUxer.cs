/*
 * Small string helpers for wildcard file-name matching and for picking one field out of a
 * comma-separated value.
 */
using System.Text.RegularExpressions;

namespace TelviVia.Commons
{
    /// <summary>
    /// 文字列操作ユーティリティ
    /// </summary>
    public static class StringUxer
    {
        /// <summary>
        /// ワイルドカード（*:0文字以上、?:1文字）で文字列全体が一致するか（大文字小文字は区別しない）。
        /// </summary>
        public static bool WildcardMatch(string text, string pattern)
        {
            if (text == null || pattern == null) return false;
            // Escaping first keeps every other regex character literal. The escaped \* and \? then
            // become .* and ., so "*.csv" becomes ^.*\.csv$ and must match the whole name.
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// カンマ区切り文字列の指定位置（0始まり）の値を返す。範囲外は既定値。
        /// </summary>
        public static string GetStringByIndexFormCsv(string csv, int index, string defaultValue)
        {
            // Fields are not trimmed, and an empty field comes back as an empty string: index 1 of
            // "a,,c" gives "", while index 3 gives the default.
            if (string.IsNullOrEmpty(csv) || index < 0) return defaultValue;
            var values = csv.Split(',');
            return index < values.Length ? values[index] : defaultValue;
        }
    }
}
