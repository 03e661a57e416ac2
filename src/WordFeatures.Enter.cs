using System;

namespace AdlamOffice
{
    /// <summary>
    /// Word-specific editing aids that run alongside the Adlam IME.
    /// HandleEnter: when the insertion point is past the prefix of a typed
    /// list item and Enter is pressed, schedules the next item at the same
    /// level (or, for an empty item, moves it up one level when nested /
    /// removes its prefix when top level).
    /// </summary>
    public partial class WordFeatures
    {
        /// <summary>
        /// Enter handling for typed list items. Called from the hook before
        /// the Adlam IME processes the key. For an empty item the change is
        /// applied here and the block is renumbered; true is returned. For a
        /// non-empty item the continuation of the list is handed to
        /// <paramref name="later"/> and false is returned, as it is when the
        /// caret is not in a list item.
        /// </summary>
        public bool HandleEnter(Action<Action> later)
        {
            dynamic sel = app.Selection;
            // Only a collapsed caret is handled; with a selection Enter is left to normal
            // processing.
            if ((int)sel.Start != (int)sel.End)
                return false;
            dynamic para = sel.Paragraphs.First;
            dynamic range = para.Range;
            string text = (string)(range.Text ?? string.Empty);
            // n is the digit length of the typed prefix; 0 means the paragraph is not a typed list
            // item.
            int n = AdlamText.ListPrefixDigitLength(text);
            if (n == 0)
                return false;
            int itemStart = range.Start;
            // Offset of the prefix end from itemStart in document positions, compared with the
            // caret below.
            int prefixEnd = PrefixPositions(range, text, n);
            if ((int)sel.Start < itemStart + prefixEnd)
                return false;  // caret is before/inside the list prefix

            int level = AdlamText.ListLevel(text.Substring(0, n));
            // The character right after the digits is the list mark, reused for the next item.
            char mark = text[n];
            if (AdlamText.IsEmptyListItem(text))
            {
                // A nested empty item moves up one level; a top-level
                // empty item loses its prefix and so leaves the list.
                if (level > 1)
                    ChangeTypedLevel(para, -1);
                else
                {
                    dynamic dup = range.Duplicate;
                    dup.SetRange(itemStart, itemStart + prefixEnd);
                    dup.Delete();
                }
                // Renumbers from the caret's paragraph after the level change or prefix removal.
                RenumberBlock(sel.Paragraphs.First);
                return true;
            }

            // The next item is made later by the caller, once Enter has created the new paragraph;
            // false lets Enter proceed.
            later(() => ContinueList(level, mark));
            return false;
        }
    }
}
