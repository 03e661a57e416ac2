namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Fix display: records the selection's start and end, applies the settings to each
        // ADLaM paragraph through its range, then restores the selection.
        public int FixDisplay()
        {
            var doc = ActiveDocOrNull();
            if (doc == null)
            {
                return 0;
            }

            // Record the original selection start and end.
            dynamic selection = app.Selection;
            int originalStart = selection.Start;
            int originalEnd = selection.End;
            // A collapsed selection scans the whole document; otherwise only the selected
            // paragraphs.
            dynamic scope = originalStart == originalEnd ? doc.Content : selection.Range;
            string targetFont = Settings.Font;
            int changed = 0;

            bool undoOn = BeginUndo("Fix ADLaM Display");
            try
            {
                app.ScreenUpdating = false;

                foreach (dynamic paragraph in scope.Paragraphs)
                {
                    dynamic paragraphRange = paragraph.Range;
                    string text = paragraphRange.Text;

                    // Paragraphs without ADLaM text are skipped and not counted.
                    if (!AdlamText.ContainsAdlam(text)) continue;

                    // Apply mark only in legacy mode
                    if (Settings.LegacyMode && text.Length > 0 && text[0] != AdlamText.RLM)
                    {
                        int at = paragraphRange.Start;   // the mark shifts the selection after it
                        // Uses <= so a selection starting exactly at the paragraph start moves too
                        // and stays on the same text; e.g. start 10, mark at 10 gives 11.
                        if (at <= originalStart) originalStart++;
                        if (at <= originalEnd) originalEnd++;
                        paragraphRange.InsertBefore(AdlamText.RLM.ToString());
                        // Re-read so the range covers the inserted mark.
                        paragraphRange = paragraph.Range;
                    }

                    // Paragraph direction, set through the range
                    paragraphRange.ParagraphFormat.ReadingOrder = RtlOrder;

                    // Font, set through the range
                    SetFonts(paragraphRange.Font, targetFont, true);

                    // Right-to-left run
                    try
                    {
                        // RtlRun works on the selection, so the paragraph is selected; the
                        // recorded selection is restored in finally.
                        paragraphRange.Select();
                        app.Selection.RtlRun();
                    }
                    catch { }

                    changed++;
                }

                return changed;
            }
            finally
            {
                app.ScreenUpdating = true;
                try
                {
                    // Restores the recorded start and end, shifted by any marks inserted before
                    // them; a failure is ignored so EndUndo still runs.
                    doc.Range(originalStart, originalEnd).Select();
                }
                catch { }
                EndUndo(undoOn);
            }
        }
    }
}
