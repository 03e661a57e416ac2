namespace AdlamOffice
{
    // Document-level features: inserting and refreshing a table of contents
    // for Adlam text.
    public partial class WordFeatures
    {
        /// <summary>
        /// Inserts a TOC at the cursor when the document has none, updates every TOC,
        /// sets it to left-to-right reading order and the configured font,
        /// and converts its Western digits to Adlam digits.
        /// Returns true when there is no active document or a TOC contains a tab.
        /// </summary>
        public bool TableOfContents()
        {
            dynamic doc = ActiveDocOrNull();
            // A missing document returns true, the same as finding a tab.
            if (doc == null) { return true; }  // no active document

            bool undoStarted = BeginUndo("ADLaM Table of Contents");
            try
            {
                // Field codes are hidden, so the TOC text read below shows results.
                try { doc.ActiveWindow.View.ShowFieldCodes = false; } catch { }
                int count = (int)doc.TablesOfContents.Count;
                if (count == 0)
                {
                    dynamic selRange = app.Selection.Range;
                    // A new TOC is made only when none exists. It covers heading levels 1 to 3,
                    // with right-aligned page numbers and hyperlinks.
                    doc.TablesOfContents.Add(Range: selRange, UseHeadingStyles: true, UpperHeadingLevel: 1, LowerHeadingLevel: 3, IncludePageNumbers: true, RightAlignPageNumbers: true, UseHyperlinks: true);
                }
                bool hit = false;
                foreach (dynamic toc in doc.TablesOfContents)
                {
                    toc.Update();
                    var range = toc.Range;
                    // The text is read after Update but before digit replacement. Both the digit
                    // checks and the tab test therefore see Western digits.
                    string txt = (string)(range.Text ?? string.Empty);
                    try { range.ParagraphFormat.ReadingOrder = RtlOrder; } catch { }
                    SetFonts(range.Font, Settings.Font, true);
                    // Each digit i maps to DigitZero + i; for example, '7' becomes DigitZero + 7.
                    // Digits that are absent from the text are not searched.
                    for (int i = 0; i <= 9; i++)
                    {
                        string digit = ((char)('0' + i)).ToString();
                        if (txt.Contains(digit))
                        {
                            // toc.Range is read again for each replacement instead of reusing the
                            // earlier range.
                            FindReplace(toc.Range, digit, AdlamText.FromCodePoint(AdlamText.DigitZero + i), ReplaceAll);
                        }
                    }
                    // The result is true if any TOC contains a tab.
                    if (txt.IndexOf('\t') >= 0) { hit = true; }
                }
                return hit;
            }
            finally
            {
                EndUndo(undoStarted);
            }
        }
    }
}
