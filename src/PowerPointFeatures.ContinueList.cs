using System;

namespace AdlamOffice
{
    /// <summary>
    /// PowerPoint-side automation via late-bound COM.
    /// </summary>
    public partial class PowerPointFeatures
    {
        /// <summary>
        /// Continues a numbered list from the paragraph that holds the text
        /// selection. That paragraph gets the given number and mark. Each
        /// following paragraph that starts with a list prefix is renumbered in
        /// turn and keeps its own mark. When the selection sits at the start of
        /// the paragraph, the caret is moved past the new prefix.
        /// Best-effort; failures are logged.
        /// </summary>
        private void ContinueListNumbering(int next, char mark)
        {
            try
            {
                dynamic sel = Selection();
                // Only a text selection has a paragraph to number; any other selection does
                // nothing.
                if (sel == null || (int)sel.Type != ppSelectionText)
                {
                    return;
                }

                dynamic shape = sel.ShapeRange.Item(1).TextFrame2.TextRange;
                int first = sel.TextRange2.Start;
                int index = ParagraphIndex(shape, first);
                dynamic draft = shape.Paragraphs(index, 1);
                // A paragraph that already starts with a list prefix is left as it is, and nothing
                // after it is renumbered.
                if (AdlamText.ListPrefixDigitLength((string)draft.Text + " ") > 0)
                {
                    return;
                }

                // Read before SetPrefix, because the inserted prefix moves the paragraph's text.
                bool caretAtStart = first == (int)draft.Start;
                SetPrefix(draft, next, mark);
                int number = next;
                // Subsequent source list paragraphs continue the run.
                int lastParagraph = shape.Paragraphs.Count;
                // Renumbering stops at the first following paragraph without a prefix. For
                // example, next = 3 gives this paragraph 3 and the items after it 4, 5, and so on.
                for (int candidate = index + 1; candidate <= lastParagraph; candidate++)
                {
                    dynamic paragraph = shape.Paragraphs(candidate, 1);
                    string text = paragraph.Text ?? string.Empty;
                    int digits = AdlamText.ListPrefixDigitLength(text + " ");
                    if (digits == 0)
                    {
                        break;
                    }
                    // text[digits] is the mark that follows the digits, so each item keeps its own
                    // mark.
                    SetPrefix(paragraph, ++number, text[digits]);
                }

                if (caretAtStart)
                {
                    // Re-read after the prefix change. The caret goes after the numeral, the mark
                    // and the list space, counted in this range's units (UTF-16 or code points).
                    dynamic paragraph = shape.Paragraphs(index, 1);
                    int caret = (int)paragraph.Start + Units(AdlamText.FormatNumber(next, 0) + mark + AdlamText.ListSpace, Utf16(paragraph));
                    shape.Characters(caret, 0).Select();
                }
            }
            catch (Exception exception)
            {
                Log.Error("PowerPoint list continue", exception);
            }
        }
    }
}
