/*
 * Filters line names by exact membership. When any include names exist, only those pass and the
 * exclude list is ignored; otherwise every name not in the exclude list passes.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelviVia.InBox {
    /// <summary>
    /// 回線フィルタ
    /// </summary>
    public class LineFilterUxer : IFilterUxer<string> {
        private readonly HashSet<string> includedLines;
        private readonly HashSet<string> excludedLines;

        public LineFilterUxer(IEnumerable<string> included, IEnumerable<string> excluded) {
            includedLines = new HashSet<string>(included ?? Enumerable.Empty<string>());
            excludedLines = new HashSet<string>(excluded ?? Enumerable.Empty<string>());
        }

        public IEnumerable<string> ApplyFilter(IEnumerable<string> lineNames) {
            if (includedLines.Any()) {
                // The result is lazy and uses the default case-sensitive string equality.
                return lineNames.Where(name => includedLines.Contains(name));
            }else {
                return lineNames.Where(name => !excludedLines.Contains(name));
            }
        }

        public bool CanPass(string lineName) {
            // A single name passes when its one-element list survives ApplyFilter.
            return HasAnyPass(new[] { lineName });
        }

        public bool HasAnyPass(IEnumerable<string> candidates) {
            return ApplyFilter(candidates).Any();
        }
    }
}
