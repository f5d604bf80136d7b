/*
 * Parses one section of an INI file read as Shift_JIS into a key/value dictionary without using
 * the Windows profile API, and checks whether a key in such a dictionary is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using TelviVia.Ini;
using TelviVia.Commons;

namespace TelviVia.Ini {
    public static class IniReaderUxer {
        /// <summary>
        /// Iniファイルから指定したセクション配下の Key(string)  Value(string) のDicを返却する
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ReadSection(string path, string section) {
            var result = new Dictionary<string, string>();
            var lines = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
            bool inTargetSection = false;

            foreach (var line in lines) {
                string trimmed = line.Trim();
                if (trimmed.StartsWith(";")) {
                    continue;
                }

                // セクションヘッダ判定
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]")){
                    // The whole trimmed line is compared, so "[ Sftp ]" does not match section
                    // "Sftp". Any other header ends the target section, and a repeated target
                    // header adds to the same result.
                    inTargetSection = (trimmed == $"[{section}]");
                } else if (inTargetSection && trimmed.Contains("=")) {
                    int idx = trimmed.IndexOf('=');
                    // A line starting with "=" is skipped. Otherwise the value is everything after
                    // the first "=": "A = b=c" gives key "A" and value "b=c". A later duplicate
                    // key overwrites the earlier one.
                    if (idx > 0) {
                        string key = trimmed.Substring(0, idx).Trim();
                        string value = trimmed.Substring(idx + 1).Trim();
                        result[key] = value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Iniの設定内容が null または空かを判定
        /// </summary>
        /// <param name="iniDic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsEmptyByIniDic(Dictionary<string,string> iniDic, string key) {
            var val = DictionaryUxer.GetValueOrDefault(iniDic, key,string.Empty);
            // A missing key and an empty value both count as empty.
            return string.IsNullOrEmpty(val);
        }
    }
}
