/*
 * Reads one INI section, read as Shift_JIS, in which a value may point at another entry written as
 * {[Section]Key}. The whole file is first parsed into per-section dictionaries. Each value of the
 * requested section is then replaced by the value it refers to, following chains of references up
 * to a depth limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TelviVia.Ini;
using TelviVia.Commons;

namespace TelviVia.Ini {
    public static class IniReferenceResolveUxer {

        /// <summary>
        /// Key Value参照の {[Section] Key} の形式で記述されていた場合に参照したValueを配置する
        /// </summary>
        public static Dictionary<string, string> ReadSectionWithReference(string path, string section, int maxDepth = 3) {
            var lines = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
            var allSections = ParseAllSections(lines);

            var resolved = new Dictionary<string, string>();
            // A missing section gives an empty dictionary rather than an error.
            if (!allSections.ContainsKey(section)) return resolved;

            foreach (var kv in allSections[section]) {
                // Each value starts with its own budget of maxDepth hops.
                resolved[kv.Key] = ResolveValue(allSections, kv.Value, maxDepth);
            }

            return resolved;
        }


        //===========================================================
        /// <summary>
        /// 事前にすべてのセクションをパースするメソッド
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> ParseAllSections(string[] lines) {
            var result = new Dictionary<string, Dictionary<string, string>>();
            string currentSection = null;

            foreach (var line in lines) {
                var trimmed = line.Trim();
                if (trimmed.StartsWith(";") || string.IsNullOrEmpty(trimmed)) {
                    continue;
                }

                if (trimmed.StartsWith("[") && trimmed.EndsWith("]")){
                    currentSection = trimmed.Substring(1, trimmed.Length - 2);
                    // A repeated header starts a fresh dictionary, so only the keys after its last
                    // occurrence survive. IniReaderUxer.ReadSection merges them instead.
                    result[currentSection] = new Dictionary<string, string>();
                }else if (currentSection != null && trimmed.Contains("=")){
                    // Lines before the first header are ignored, and a line starting with "=" is
                    // stored under an empty key.
                    var idx = trimmed.IndexOf('=');
                    var key = trimmed.Substring(0, idx).Trim();
                    var val = trimmed.Substring(idx + 1).Trim();
                    result[currentSection][key] = val;
                }
            }

            return result;
        }

        /// <summary>
        /// {[Section]Key} 形式の値を再帰的に解決
        /// </summary>
        private static string ResolveValue(Dictionary<string, Dictionary<string, string>> sections, string value, int depth) {
            // Depth counts hops. With maxDepth 3, a chain A→B→C→D resolves to D's value, but a
            // further reference in D is returned as its raw text. The same limit also ends loops
            // such as B pointing back to A.
            if (depth <= 0 || string.IsNullOrEmpty(value)) return value;

            // The whole value must be one reference, so "x{[S]K}" is left as it is. Names inside
            // it are not trimmed: "{[Common] Host}" looks for key " Host", finds nothing, and the
            // text stays unresolved.
            var match = Regex.Match(value, @"^\{\[(.+?)\](.+?)\}$");
            if (match.Success) {
                var targetSection = match.Groups[1].Value;
                var targetKey = match.Groups[2].Value;

                if (sections.ContainsKey(targetSection) && sections[targetSection].ContainsKey(targetKey)) {
                    var refVal = sections[targetSection][targetKey];
                    return ResolveValue(sections, refVal, depth - 1);
                }
            }

            // A reference to a missing section or key comes back unchanged as its literal text.
            return value;
        }
    }    
}
