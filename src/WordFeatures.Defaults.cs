namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// Runs ApplyMode on each open document whose full name is not yet in the applied set, and
        /// ignores any exception raised while walking the collection.
        /// </summary>
        public void ApplyModeToNewDocuments()
        {
            try
            {
                if(app.Documents.Count == 0) 
                    return;
                foreach(var doc in app.Documents)
                {
                    string n = doc.FullName;
                    if(!applied.Contains(n))
                        ApplyMode(doc);
                }
            }
            catch
            {
            }
        }
        public void ForgetApplied()
        {
            // After this, the next ApplyModeToNewDocuments call treats every open document as new.
            applied.Clear();
        }
        public void MakeDefault()
        {
            // Edits the Normal template's Normal style fonts and reading order, then saves it; the
            // finally block closes the template even when an edit fails.
            var tpl = app.NormalTemplate.OpenAsDocument();
            try
            {
                var style = tpl.Styles.Item(StyleNormal);
                SetFonts(style.Font, Settings.Font, true);
                style.ParagraphFormat.ReadingOrder = RtlOrder;
                // Section direction errors are caught separately so the style changes still get
                // saved.
                try
                {
                    foreach(var sec in tpl.Sections)
                        sec.PageSetup.SectionDirection = 0;
                }
                catch
                {
                }
                tpl.Save();
            }
            finally
            {
                tpl.Close();
            }
        }
    }
}
