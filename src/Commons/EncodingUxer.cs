/*
 * Maps settings-file encoding names to an EncodingType, and each type to a concrete Encoding.
 * Callers therefore keep the type and create the encoding only when reading or writing.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TelviVia.Commons
{
    /// <summary>
    /// エンコーディング指定ユーティリティ
    /// </summary>
    public static class EncodingUxer
    {
        /// <summary>
        /// エンコーディングの種類
        /// </summary>
        public enum EncodingType
        {
            /// <summary>UTF-8（BOMなし）</summary>
            Utf8WithoutBom,
            /// <summary>UTF-8（BOMあり）</summary>
            Utf8WithBom,
            /// <summary>Shift_JIS</summary>
            ShiftJis,
        }

        /// <summary>
        /// 設定ファイル等で指定するエンコーディング名（大文字小文字は区別しない）
        /// </summary>
        private static readonly Dictionary<string, EncodingType> _nameMap = new Dictionary<string, EncodingType>(StringComparer.OrdinalIgnoreCase)
        {
            { "utf8", EncodingType.Utf8WithoutBom },
            { "utf-8", EncodingType.Utf8WithoutBom },
            { "utf8bom", EncodingType.Utf8WithBom },
            { "utf-8-bom", EncodingType.Utf8WithBom },
            { "shift_jis", EncodingType.ShiftJis },
            { "sjis", EncodingType.ShiftJis },
        };

        /// <summary>
        /// 種類に対応するエンコーディングを返す。
        /// </summary>
        public static Encoding GetEncoding(EncodingType encodingType)
        {
            // Utf8WithoutBom and any value outside the enum fall to the default branch, giving
            // UTF-8 without a byte-order mark.
            switch (encodingType)
            {
                case EncodingType.Utf8WithBom:
                    // true makes GetPreamble return the UTF-8 byte-order mark, which writers that
                    // honour the preamble put at the start of the file.
                    return new UTF8Encoding(true);
                case EncodingType.ShiftJis:
                    return Encoding.GetEncoding("shift_jis");
                default:
                    return new UTF8Encoding(false);
            }
        }

        /// <summary>
        /// エンコーディング名から種類を返す。不明な名前はnull。
        /// </summary>
        public static EncodingType? GetEncodingType(string encodingName)
        {
            // Names are trimmed and matched case-insensitively, so " UTF-8 " gives Utf8WithoutBom.
            // A null or unknown name gives null, and the caller chooses the fallback.
            if (encodingName != null && _nameMap.TryGetValue(encodingName.Trim(), out var encodingType)) return encodingType;
            return null;
        }
    }
}
