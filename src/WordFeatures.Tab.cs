/*
 * Changes a list paragraph's typed level with Tab (deeper) or Shift+Tab (shallower) when the caret
 * sits in its digit prefix, then renumbers the block as one undo step.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        public bool HandleTab(bool shift)
        {
            dynamic range = app.Selection;
            int startPos = range.Start;
            int endPos = range.End;
            // Selections spanning text are not handled here.
            if (startPos != endPos) return false;

            dynamic para = range.Paragraphs.First;
            dynamic r = para.Range;
            string text = r.Text ?? "";
            int prefix = AdlamText.ListPrefixDigitLength(text);
            if (prefix == 0) return false;
            // Only a caret at or before the prefix's end qualifies.
            if ((int)range.Start > (int)r.Start + PrefixPositions(r, text, prefix)) return false;

            bool undo = BeginUndo("ADLaM List Level");
            try { ChangeTypedLevel(para, shift ? -1 : 1); RenumberBlock(range.Paragraphs.First); }
            finally { EndUndo(undo); }
            return true;
        }
    }
}
