/*
 * Helpers for Word automation through late-bound objects: pick the range to work on, run a
 * literal, case-sensitive find and replace inside it, and test text for Latin letters.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Range of the selection, or of the word at the cursor when nothing is selected
        private dynamic TargetRange()
        {
            var sel = app.Selection;
            if ((int)sel.Start == (int)sel.End)
            {
                // Expands a copy by unit 2, a word, so only r grows to cover the word at the
                // cursor.
                var r = sel.Range.Duplicate;
                r.Expand(2);
                return r;
            }
            return sel.Range;
        }

        private static void FindReplace(dynamic range, string find, string replace, int mode)
        {
            // Searching a duplicate keeps the caller's range from being redefined to a match; Wrap
            // 0 stops the search at the range end.
            var f = range.Duplicate.Find;
            f.ClearFormatting();
            f.Replacement.ClearFormatting();
            f.Text = find;
            f.Replacement.Text = replace;
            f.Forward = true;
            f.Wrap = 0;
            f.Format = false;
            f.MatchCase = true;
            f.MatchWholeWord = false;
            f.MatchWildcards = false;
            f.MatchSoundsLike = false;
            f.MatchAllWordForms = false;
            // mode goes straight through as Word's Replace option.
            f.Execute(Replace: mode);
        }

        private static bool HasLatinLetters(string s)
        {
            // Counts any letter below U+0250, the Basic Latin through Latin Extended-B blocks.
            foreach (var ch in s)
                if (ch < 0x0250 && char.IsLetter(ch))
                    return true;
            return false;
        }
    }
}
