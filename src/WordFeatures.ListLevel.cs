/*
 * Shifts each selected paragraph one way by delta inside a single undo step. Numbered list
 * paragraphs get a new level clamped to 1..9 and are logged before and after. Other paragraphs go
 * to ChangeTypedLevel or else to Word's Indent/Outdent. Afterwards, RenumberBlock runs once from
 * the first paragraph that ChangeTypedLevel accepted.
 */
using System;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Change list level (structured indentation)
        public void ChangeListLevel(int delta)
        {
            var doc = ActiveDocOrNull();
            if (doc == null) return;
            // Any delta that isn't positive, zero included, gets the decrease label; the finally
            // block always closes the undo step, even on an exception.
            bool undo = BeginUndo(delta > 0 ? "ADLaM Increase Indent" : "ADLaM Decrease Indent");
            try
            {
                dynamic firstParagraph = null;
                foreach (dynamic p in app.Selection.Range.Paragraphs)
                {
                    dynamic listFormat = p.Range.ListFormat;
                    bool listNum = false;
                    // A ListType of 0, or a failed read, sends the paragraph down the non-list
                    // path.
                    try { listNum = (int)listFormat.ListType != 0; } catch { }
                    if (!listNum)
                    {
                        // plain paragraph-style indent
                        if (ChangeTypedLevel(p, delta))
                        {
                            // Only the first accepted paragraph is kept as the starting point for
                            // renumbering.
                            if (firstParagraph == null) firstParagraph = p;
                        }
                        else
                        {
                            try {
                                if (delta > 0) p.Indent(); else p.Outdent();
                            } catch { }
                        }
                        continue;
                    }
                    int level = (int)listFormat.ListLevelNumber;
                    // The old number is captured before the change so the log can compare it.
                    string num = listFormat.ListString;
                    // Level 9 with delta +1 stays 9 and is skipped; level 2 with delta -3 becomes
                    // 1.
                    int newLevel = Math.Max(1, Math.Min(9, level + delta));
                    if (newLevel != level)
                    {
                        try { listFormat.ListLevelNumber = newLevel; }
                        catch
                        { // fallback: single-paragraph list ops
                            if (delta > 0) listFormat.ListIndent();
                            else listFormat.ListOutdent();
                        }
                    }
                    try
                    {
                        dynamic lf = p.Range.ListFormat;
                        Log.Write("List level " + level + " -> " + (int)lf.ListLevelNumber + ", number '" + Plain(num) + "' -> '" + Plain((string)lf.ListString) + "'");
                    }
                    catch { }
                }
                if (firstParagraph != null) RenumberBlock(firstParagraph);
            }
            finally { EndUndo(undo); }
        }
    }
}
