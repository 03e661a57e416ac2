namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Returns a copy of the range that starts where p starts and holds exactly the given text.
        // The length is tried first in UTF-16 units, then in code points.
        private static object PrefixRange(dynamic p, string text)
        {
            int baseStart = p.Range.Start;
            // UTF-16 length is tried before code points. For example, two ADLaM digits and "." are
            // 5 UTF-16 units but 3 code points, since ADLaM lies outside the BMP. Null means
            // neither length matched.
            foreach (int candidate in new int[] { text.Length, CodePoints(text) })
            {
                dynamic range = p.Range.Duplicate;
                range.SetRange(baseStart, baseStart + candidate);

                if ((string)range.Text == text) return range;
            }
            return null;
        }

        private static int CodePoints(string t)
        {
            int k = 0;
            for (int i = 0; i < t.Length; i++)
            {
                // A high surrogate at the very end has no pair and counts as one code point.
                if (char.IsHighSurrogate(t[i]) && i + 1 < t.Length) i++;
                k++;
            }
            return k;
        }

        private static void SetAllSlots(dynamic font, string name)
        {
            // Each slot is set on its own, so one rejected slot does not stop the rest.
            try { font.Name = name; } catch { }
            try { font.NameAscii = name; } catch { }
            try { font.NameOther = name; } catch { }
            try { font.NameBi = name; } catch { }
        }
    }
}
