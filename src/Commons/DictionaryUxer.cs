/*
 * Adds a dictionary lookup that falls back to a caller-given default.
 */
using System.Collections.Generic;

namespace TelviVia.Commons
{
    /// <summary>
    /// 辞書操作ユーティリティ
    /// </summary>
    public static class DictionaryUxer
    {
        /// <summary>
        /// キーがあればその値、なければ既定値を返す。
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue defaultValue)
        {
            // Only a missing key gives the default; a key stored with a null value returns null.
            return dic.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
