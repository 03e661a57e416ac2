/*
 * Applies a configured font and right-to-left reading order to a document through late-bound
 * calls, all inside one undo record. ApplyModeToAllOpen runs ApplyMode on each open document.
 * Every step has its own empty catch, so a property that fails is skipped and the later steps
 * still run.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        public void ApplyMode(dynamic doc)
        {
            if (doc == null) return;

            string font = Settings.Font;

            // EndUndo receives this flag in the finally block, so the undo record is closed even
            // if a step throws.
            bool undoRecord = BeginUndo("ADLaM Mode");
            try
            {
                // Default style: font and right-to-left reading order.
                try
                {
                    dynamic style = doc.Styles.Item(StyleNormal);
                    SetFonts(style.Font, font, true);
                    style.ParagraphFormat.ReadingOrder = RtlOrder;
                }
                catch { }

                try { doc.Content.ParagraphFormat.ReadingOrder = RtlOrder; } catch { }
                try { SetFonts(doc.Content.Font, font, false); } catch { }

                // Sections: right-to-left page direction.
                try
                {
                    foreach (dynamic section in doc.Sections)
                    {
                        // Each section has its own try, so one section that rejects the value does
                        // not stop the rest.
                        try { section.PageSetup.SectionDirection = 0; } catch { }
                    }
                }
                catch { }

                // Tables: right-to-left direction.
                try
                {
                    foreach (dynamic table in doc.Tables)
                    {
                        try { table.TableDirection = 0; } catch { }
                    }
                }
                catch { }

                // The full name is added even when earlier steps failed, because their catches
                // swallow the errors.
                try { applied.Add((string)doc.FullName); } catch { }
            }
            finally
            {
                EndUndo(undoRecord);
            }
        }

        public void ApplyModeToAllOpen()
        {
            try
            {
                // An exception while enumerating the documents ends the whole loop silently.
                foreach (dynamic doc in app.Documents)
                    ApplyMode(doc);
            }
            catch { }
        }
    }
}
