/*
 * Converts between text-range positions and string indexes, where a surrogate pair may count as
 * one unit or two, and reads paragraph list numbers. Utf16 picks the counting mode that Units and
 * ToIndex take; the paragraph helpers use 1-based indexes.
 */
using System;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        /// <summary>
        /// If the range can't be read, it is taken to count UTF-16 units.
        /// </summary>
        static bool Utf16(dynamic tr) { try { return (int)tr.Length == ((string)tr.Text ?? string.Empty).Length; } catch { return true; } }
        static int Units(string s, bool utf16) { if (utf16) return s.Length; int n = 0; for (int i = 0; i < s.Length; i++) { if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length) i++; n++; } return n; }
        /// <summary>
        /// Example, not UTF-16: in "a", an emoji, "b", chars 2 steps past "a" and the two-unit
        /// pair, giving index 3.
        /// </summary>
        static int ToIndex(string s, int chars, bool utf16) { if (utf16) return Math.Min(chars, s.Length); int u = 0; int i = 0; while (i < chars && u < s.Length) { u += char.IsHighSurrogate(s[u]) && u + 1 < s.Length ? 2 : 1; i++; } return u; }
        static dynamic TextOfShapeOf(dynamic tr) { try { return tr.Parent.TextRange; } catch { return null; } }

        static int ParagraphIndex(dynamic all, int charStart)
        {
            int n = all.Paragraphs.Count;
            for (int p = 1; p <= n; p++)
            {
                dynamic para = all.Paragraphs(p, 1);
                int ps = (int)para.Start;
                // A position past the end of every paragraph falls to the last one.
                if (charStart < ps + (int)para.Length || p == n)
                    return p;
            }
            return 1;
        }

        static bool HasPrefix(dynamic all, int i)
        {
            try { return AdlamText.ListPrefixDigitLength((string)all.Paragraphs(i, 1).Text + " ") > 0; } catch { return false; }
        }

        static int NumberOf(dynamic all, int i)
        {
            string pl = (string)all.Paragraphs(i, 1).Text;
            int len = AdlamText.ListPrefixDigitLength(pl + " ");
            double d;
            // Yields 0 when there is no digit prefix or it fails to parse.
            return len > 0 && AdlamText.TryParseNumber(pl.Substring(0, len), out d) ? (int)d : 0;
        }
    }
}
