using System;

namespace AdlamOffice
{
    // Formatting behaviours for Microsoft Word.

    public partial class WordFeatures
    {
        /// When the writer moves past a word that opens a sentence and begins with a
        /// small Adlam letter, capitalize that first letter. Only the word ending at
        /// the cursor is touched, and the same word is not capitalized twice.
        public void CapitalizeLastWord()
        {
            dynamic selection = app.Selection;
            int caret = selection.Start;
            if (caret != (int)selection.End) return;
            int paraStart = selection.Paragraphs.First.Range.Start;
            if (caret <= paraStart) return;

            // Looks back at most 80 positions, never before the paragraph start.
            int from = Math.Max(paraStart, caret - 80);
            dynamic probe = selection.Range.Duplicate;
            probe.SetRange(from, caret);
            string before = probe.Text ?? string.Empty;
            // Word may count positions either in UTF-16 units or in code points;
            // find out which one applies to this text.
            bool unitOffsets = caret - from == before.Length;
            // If neither counting matches the text length, nothing is done.
            if (!unitOffsets && caret - from != CodePoints(before)) return;

            int n = before.Length;
            // Walks back over trailing non-letters. A single-char letter or digit at the word end
            // means the word is not Adlam, so nothing is done. The walk stops at an Adlam word
            // character or digit.
            while (n > 0)
            {
                if (n >= 2 && char.IsLowSurrogate(before[n - 1])
                    && char.IsHighSurrogate(before[n - 2]))
                {
                    int c = char.ConvertToUtf32(before[n - 2], before[n - 1]);
                    if (IsAdlamWordChar(c) || AdlamText.IsDigit(c)) break;
                    n -= 2;
                }
                else
                {
                    if (char.IsLetterOrDigit(before[n - 1])) return;
                    n--;
                }
            }
            int run = n;
            // Then walks back over Adlam word characters to the word start. n == run means no such
            // character was found.
            while (n >= 2 && char.IsLowSurrogate(before[n - 1])
                && char.IsHighSurrogate(before[n - 2])
                && IsAdlamWordChar(char.ConvertToUtf32(before[n - 2], before[n - 1])))
                n -= 2;
            if (n == run) return;
            // Adlam letters are surrogate pairs, so the first letter is read from two chars.
            int ch = char.ConvertToUtf32(before[n], before[n + 1]);
            if (!AdlamText.IsSmall(ch)) return;
            if (!AdlamText.StartsSentence(before.Substring(0, n),
                                          from == paraStart)) return;
            // Converted back to document positions.
            int start = from + (unitOffsets ? n : CodePoints(before.Substring(0, n)));
            // The same word start is never capitalized twice in a row.
            if (start == lastCapitalized) return;
            // InitialLength decides how many of at most four chars form the initial.
            string initial = before.Substring(n, AdlamText.InitialLength(before.Substring(n, Math.Min(4, run - n))));
            dynamic range = selection.Range.Duplicate;
            // In code-point offsets a pair counts as one position, so a 4-char initial spans 2
            // positions.
            range.SetRange(start, start + (unitOffsets ? initial.Length : initial.Length / 2));
            // Replaced only when the document text still matches.
            if (((string)range.Text) != initial) return;
            range.Text = AdlamText.Upper(initial);
            lastCapitalized = start;
        }

        private bool BeginUndo(string name)
        {
            // If StartCustomRecord throws, false is returned so that EndUndo does not close a
            // record that was never opened.
            try { app.UndoRecord.StartCustomRecord(name); return true; } catch { return false; }
        }

        private void EndUndo(bool started)
        {
            if (started) { try { app.UndoRecord.EndCustomRecord(); } catch { } }
        }
    }
}
