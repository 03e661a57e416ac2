namespace AdlamOffice
{
    /// <summary>Word-level list helpers working on the active document through late-bound COM calls.</summary>
    public partial class WordFeatures
    {
        /// <summary>Strip right-to-left override and pop-directional-formatting marks.</summary>
        private static string Plain(string s)
        {
            return (s ?? string.Empty).Replace("\u202E", string.Empty).Replace("\u202C", string.Empty);
        }

        /// <summary>Removes list numbering from the selection, strips Adlam-numeral prefixes from its
        /// paragraphs and renumbers the paragraph block that follows the selection.</summary>
        public void RemoveNumbering()
        {
            dynamic doc = ActiveDocOrNull();
            if (doc == null) return; // no document open
            bool undo = BeginUndo("ADLaM Remove Numbering");
            try
            {
                // The range is taken before numbering is removed, and its paragraphs are walked
                // afterwards.
                dynamic range = app.Selection.Range;
                // Silently ignore "no numbering anywhere" so the per-paragraph pass below still runs.
                try { range.ListFormat.RemoveNumbers(); } catch { }

                foreach (dynamic d in range.Paragraphs)
                {
                    string text = d.Range.Text ?? string.Empty;
                    int digits = AdlamText.ListPrefixDigitLength(text);
                    if (digits == 0) continue; // fast path: not an Adlam-numeral list paragraph at all
                    // The length is digits + 2, covering the digits, the mark and the separator,
                    // so the paragraph then starts at its body.
                    dynamic prefixRange = PrefixRange(d, text.Substring(0, digits + 2));
                    if (prefixRange != null) prefixRange.Delete();
                }
                try
                {
                    // Renumber the block following the selection so its numbers don't keep the old sequence.
                    dynamic next = app.Selection.Range.Paragraphs.Last.Next();
                    if (next != null) this.RenumberBlock(next);
                }
                catch { }
            }
            finally { EndUndo(undo); }
        }
    }
}
