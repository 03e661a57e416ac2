/*
 * Builds page-number XML once, then inserts it either at the cursor or into the headers or footers
 * of every section, all inside one undo group that the finally block always closes.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        public void InsertPageNumber(string where, bool withTotal)
        {
            dynamic doc = ActiveDocOrNull();
            if (doc == null) return;
            string pageXml = PageNumberXml(withTotal, "center");
            bool beganUndo = BeginUndo("ADLaM Page Number");
            try
            {
                if (where == "cursor")
                {
                    dynamic sel = app.Selection.Range;
                    sel.InsertXML(pageXml);
                    try { sel.Fields.Update(); } catch { }
                    return;
                }
                // All sections
                foreach (dynamic sectObj in doc.Sections)
                {
                    // Indexes 1 to 3 are Word's primary, first-page and even-page header/footer
                    // slots.
                    for (int wi = 1; wi <= 3; wi++)
                    {
                        dynamic hf = (where == "header")
                            ? sectObj.Headers.Item(wi)
                            : sectObj.Footers.Item(wi);
                        // The primary slot is always written; the other two only when they already
                        // exist.
                        if (wi > 1 && !(bool)hf.Exists) continue;
                        // A linked header/footer in a later section shows the previous section's
                        // content, which has already been written.
                        if ((int)sectObj.Index > 1 && (bool)hf.LinkToPrevious) continue;
                        dynamic hfRange = hf.Range;
                        // Clearing first makes the number replace the existing content instead of
                        // adding to it.
                        hfRange.Text = string.Empty;
                        hfRange.InsertXML(pageXml);
                        RemoveTrailingEmptyParagraph(hf.Range);
                        // A failed field update is ignored, leaving the inserted content in place.
                        try { hf.Range.Fields.Update(); } catch { }
                    }
                }
            }
            finally { EndUndo(beganUndo); }
        }
    }
}
