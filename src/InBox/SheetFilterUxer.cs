/*
 * Filters sheet names with wildcard patterns checked by StringUxer.WildcardMatch. Include
 * patterns, when any exist, decide alone; otherwise names matching any exclude pattern are
 * removed.
 */
using System.Collections.Generic;
using System.Linq;
using TelviVia.Commons;

namespace TelviVia.InBox {
    public class SheetFilterUxer : IFilterUxer<string> {
        private readonly HashSet<string> includedSheets;
        private readonly HashSet<string> excludedSheets;

        public SheetFilterUxer(IEnumerable<string> included, IEnumerable<string> excluded) {
            includedSheets = new HashSet<string>(included ?? Enumerable.Empty<string>());
            excludedSheets = new HashSet<string>(excluded ?? Enumerable.Empty<string>());
        }

        public IEnumerable<string> ApplyFilter(IEnumerable<string> sheetNames) {
            // A name is added once if it matches at least one include pattern, and the input order
            // and duplicates are kept. Exclude patterns play no part in this branch.
            if (includedSheets.Any()) {
                var results  = new List<string>();
                foreach (var sheetName in sheetNames) {
                    foreach(var pattern  in includedSheets) {
                        if (StringUxer.WildcardMatch(sheetName, pattern)) {
                            results.Add(sheetName);
                            break;
                        }
                    }
                }
                return results;
            } else {
                var results = new List<string>();
                foreach (var sheetName in sheetNames) {
                    // pass is set when an exclude pattern matches, and such a name is dropped.
                    // With no exclude patterns, every name is kept.
                    bool pass = false;
                    foreach (var pattern in excludedSheets) {
                        if(StringUxer.WildcardMatch(sheetName, pattern)) {
                            pass = true;
                            break;
                        }
                    }
                    if(!pass) results.Add(sheetName);
                }
                return results;
            }
        }

        public bool CanPass(string sheetName) {
            return HasAnyPass(new[] { sheetName });
        }

        public bool HasAnyPass(IEnumerable<string> sheetNames) {
            // The result list is built in full before Any checks it.
            return ApplyFilter(sheetNames).Any();
        }
    }
}
