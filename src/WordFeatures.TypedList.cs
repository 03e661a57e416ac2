/*
 * Applies typed list prefixes to the paragraphs around the Word selection as one undo step, with
 * screen updating off. It removes Word's own numbering, then widens the range over any adjoining
 * run of already-prefixed paragraphs. It writes a prefix with the given mark on each non-blank
 * paragraph and renumbers the block from its first paragraph.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        public void NumberSelectedParagraphs(char mark)
        {
            dynamic sel = app.Selection.Range;
            bool startedUndo = BeginUndo("ADLaM Numbered List");
            try
            {
                app.ScreenUpdating = false;
                try
                {
                    // A failure to remove built-in numbering is ignored, so the typed prefixes are
                    // still applied.
                    sel.ListFormat.RemoveNumbers();
                }
                catch { }
                dynamic block = app.Selection.Range.Paragraphs;
                dynamic start = block.First;
                dynamic end = block.Last;
                // The range is widened only when the first paragraph already has a digit prefix,
                // and neighbours are added while they also have one.
                if (AdlamText.ListPrefixDigitLength((string)start.Range.Text) > 0)
                {
                    for (dynamic p = start.Previous(); p != null && AdlamText.ListPrefixDigitLength((string)p.Range.Text) > 0; p = p.Previous())
                        start = p;
                    for (dynamic p = end.Next(); p != null && AdlamText.ListPrefixDigitLength((string)p.Range.Text) > 0; p = p.Next())
                        end = p;
                }
                int count = 0;
                // The 20000 cap stops the walk even if the paragraph chain never passes end.
                for (dynamic para = start; para != null && count++ < 20000;)
                {
                    string text = para.Range.Text ?? string.Empty;
                    int digits = AdlamText.ListPrefixDigitLength(text);
                    if (digits > 0)
                        SetPrefix(para, text.Substring(0, digits), mark);
                    else if (!IsBlank(text))
                        SetPrefix(para, Placeholder(1), mark);
                    dynamic next = para.Next();
                    // The loop stops once the next paragraph starts at or after the end of end, so
                    // end is the last paragraph given a prefix.
                    if (next == null || (int)next.Range.Start >= (int)end.Range.End)
                        break;
                    para = next;
                }
                RenumberBlock(start);
            }
            finally
            {
                // Both are restored in finally, so an exception still turns screen updating back
                // on and closes the undo step.
                app.ScreenUpdating = true;
                EndUndo(startedUndo);
            }
        }
    }
}
