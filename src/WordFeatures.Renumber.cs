using System;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // RenumberFrom returns the number of paragraphs reformatted.
        private int RenumberFrom(dynamic p, bool wholeDocument) {
            // Counters are indexed by depth. Depth is at most 9, so the clear loop can always run
            // to index 11 without leaving the array.
            int[] counters = new int[12];
            int changed = 0;
            int safety = 0;
            while (p != null) {
                // The walk stops after 20000 paragraphs.
                if (++safety > 20000) break;
                string raw = (string)(p.Range.Text ?? string.Empty);
                int n = AdlamText.ListPrefixDigitLength(raw);
                if (n == 0) {
                    // a paragraph of prose ends the list; only a whole-document
                    // pass goes on past it, with fresh counters
                    if (!IsBlank(raw)) {
                        if (!wholeDocument) break;
                        // Blank paragraphs never reset the counters, so a list split by empty
                        // lines keeps counting.
                        Array.Clear(counters, 0, counters.Length);
                    }
                    p = p.Next();
                    continue;
                }
                string digits = raw.Substring(0, n);
                // clamp the depth to nine levels
                int depth = Math.Min(9, AdlamText.ListLevel(digits));
                counters[depth]++;
                for (int d = depth + 1; d < counters.Length; d++) counters[d] = 0;
                // a missing parent component counts as 1, not 0
                for (int d = 1; d < depth; d++) if (counters[d] == 0) counters[d] = 1;
                string expected = AdlamText.ListBody(counters, depth);
                // A tab right after the mark forces a rewrite even when the digits already match.
                if (expected != digits || raw[n + 1] == '\t') {
                    // The paragraph keeps its existing mark character.
                    SetPrefix(p, expected, raw[n]);
                    changed++;
                }
                p = p.Next();
            }
            return changed;
        }

        // RenumberBlock walks back over numbered and blank paragraphs to the
        // block's first numbered paragraph and renumbers from there.
        private void RenumberBlock(dynamic any) {
            // If no earlier numbered paragraph is found, renumbering starts at the paragraph
            // passed in. Blank paragraphs are crossed but never become the start.
            dynamic p = any.Previous();
            int safety = 0;
            while (p != null && safety++ < 20000) {
                string raw = (string)(p.Range.Text ?? string.Empty);
                if (AdlamText.ListPrefixDigitLength(raw) > 0) any = p;
                else if (!IsBlank(raw)) break;
                p = p.Previous();
            }
            RenumberFrom(any, false);
        }
    }
}
