using System;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>Promote/demote the typed marker prefix itself.</summary>
        private bool ChangeTypedLevel(dynamic p, int delta)
        {
            string t = (string)(p.Range.Text ?? string.Empty);
            int len = AdlamText.ListPrefixDigitLength(t);
            if (len == 0) return false;
            int lvl = AdlamText.ListLevel(t.Substring(0, len));
            // The target is clamped to 1–9. For example, level 9 with +1 stays at 9 and returns
            // true without changes.
            int target = Math.Max(1, Math.Min(9, lvl + delta));
            if (target == lvl) return true;
            // Only a placeholder is written, keeping the old mark. Real numbers come from a later
            // renumber, as HandleTab does.
            SetPrefix(p, Placeholder(target), t[len]);
            // Word's own list indent is moved to match; a failure is ignored.
            try { if (target > lvl) p.Indent(); else p.Outdent(); } catch { }   // Word UI level
            return true;
        }

        /// <summary>Delete any typed ADLaM prefixes inside a range before re-prefixing it.</summary>
        private void StripTypedPrefixes(dynamic rng)
        {
            foreach (dynamic p in rng.Paragraphs)
            {
                string t = (string)(p.Range.Text ?? string.Empty);
                int len = AdlamText.ListPrefixDigitLength(t);
                if (len == 0) continue;
                // The length is digits + 2, so the mark and separator go with the digits.
                dynamic pr = PrefixRange(p, t.Substring(0, len + 2));
                if (pr != null)
                    pr.Delete();
            }
        }

        /// <summary>Length of the typed prefix in Word positions for the given range.</summary>
        private int PrefixPositions(dynamic r, string t, int len)
        {
            // If Word's range length equals the UTF-16 length, positions count UTF-16 units;
            // otherwise they count code points.
            bool whole = (int)r.End - (int)r.Start == t.Length;
            string probe = t.Substring(0, len + 2);
            return whole ? probe.Length : CodePoints(probe);
        }
    }
}
