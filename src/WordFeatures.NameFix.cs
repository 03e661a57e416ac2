using System;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Look at the text just before the cursor and replace the last word
        // with its corrected Adlam name, if there is one.
        public void FixAdlamNameBeforeCursor()
        {
            dynamic sel = app.Selection;
            int start = sel.Start;
            if (start != (int)sel.End) return;   // don't disturb an active selection
            int paraStart = sel.Paragraphs.First.Range.Start;
            if (start <= paraStart) return;

            // Looks back at most 40 positions, never before the paragraph start.
            int from = Math.Max(paraStart, start - 40);
            dynamic probe = sel.Range.Duplicate;
            probe.SetRange(from, start);
            string text = probe.Text ?? string.Empty;

            // Positions must equal either the UTF-16 length or the code point count; e.g. two
            // astral letters are 2 positions but 4 UTF-16 units. Otherwise offsets cannot be
            // mapped and nothing is done.
            bool utf16 = start - from == text.Length;
            if (!utf16 && start - from != CodePoints(text)) return;

            int n = text.Length;
            // Steps back over trailing non-word characters, one surrogate pair at a time.
            while (n > 0 && !IsWordCharBefore(text, n))
                n -= n >= 2 && char.IsLowSurrogate(text[n - 1]) && char.IsHighSurrogate(text[n - 2]) ? 2 : 1;
            int end = n;
            while (n > 0 && IsWordCharBefore(text, n))
                n -= n >= 2 && char.IsLowSurrogate(text[n - 1]) && char.IsHighSurrogate(text[n - 2]) ? 2 : 1;
            // Stops if no word was found, or if the word reaches the probe start while more
            // paragraph text precedes, since it may be cut off.
            if (n == end || n == 0 && from > paraStart) return;   // need at least one word char, and the whole word

            string word = text.Substring(n, end - n);
            string fixedName = AdlamText.AdlamNameFix(word);
            if (fixedName == null) return;

            int wordStart = from + (utf16 ? n : CodePoints(text.Substring(0, n)));
            // lastNameFix holds the start of the last replacement so the same word is not fixed
            // twice.
            if (wordStart == lastNameFix) return;        // already handled this exact word

            dynamic target = sel.Range.Duplicate;
            target.SetRange(wordStart, wordStart + (utf16 ? word.Length : CodePoints(word)));
            // Writes only if the computed range still reads exactly the word.
            if ((string)target.Text != word) return;
            target.Text = fixedName;
            lastNameFix = wordStart;   // don't re-fix our own replacement
        }

        private static bool IsWordCharBefore(string t, int i)
        {
            if (i >= 2 && char.IsLowSurrogate(t[i - 1]) && char.IsHighSurrogate(t[i - 2]))
            {
                int c = char.ConvertToUtf32(t[i - 2], t[i - 1]);
                // Supplementary characters count if AdlamText.IsLetter or in the fixed range;
                // others use char.IsLetter.
                return AdlamText.IsLetter(c) || c >= 125252 && c <= 125259;
            }
            return char.IsLetter(t[i - 1]);
        }

        private static bool IsAdlamWordChar(int c)
        {
            return AdlamText.IsLetter(c) || c >= 125252 && c <= 125259;
        }
    }
}
