/*
 * Numbers the non-blank paragraphs of each selection, then renumbers every prefixed paragraph of
 * the whole text so lists stay consecutive.
 */
using System;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        // Types a number and the mark before each non-blank paragraph of the selected text,
        // counting from 1, then renumbers the items that follow.
        public void NumberedList(char mark)
        {
            foreach (dynamic textRange in SelectedTexts(true))
            {
                dynamic shape = TextOfShapeOf(textRange) ?? textRange;
                int start = ParagraphIndex(shape, (int)textRange.Start);
                // Length minus one marks the last selected character; Math.Max keeps an empty
                // selection on the start paragraph.
                int end = ParagraphIndex(shape, (int)textRange.Start + Math.Max(0, (int)textRange.Length - 1));
                int number = 0;
                for (int i = start; i <= end; i++)
                {
                    dynamic para = shape.Paragraphs(i, 1);
                    // Blank paragraphs get no prefix and don't advance the count.
                    if (((string)para.Text).Trim(new char[] { '\r', '\n', ' ', '\t', '\v' }).Length > 0)
                        SetPrefix(para, ++number, mark);
                }
            }
            Renumber();
        }

        public void Renumber()
        {
            foreach (dynamic textRange in this.SelectedTexts(true))
            {
                var shape = TextOfShapeOf(textRange) ?? textRange;
                int count = shape.Paragraphs.Count;
                int number = 0;
                for (int i = 1; i <= count; i++)
                {
                    if (HasPrefix(shape, i))
                    {
                        var paragraph = shape.Paragraphs(i, 1);
                        string text = paragraph.Text;
                        // Keeps each paragraph's own mark, the character right after its digits;
                        // the appended space keeps that index in range when nothing follows them.
                        SetPrefix(paragraph, ++number, text[AdlamText.ListPrefixDigitLength(text + " ")]);
                    }
                    else if (((string)shape.Paragraphs(i, 1).Text).Trim(new char[] { '\r', '\n', ' ', '\t', '\v' }).Length > 0)
                    {
                        // A non-blank unprefixed paragraph ends the list, so numbering restarts at
                        // 1; blank ones don't.
                        number = 0;
                    }
                }
            }
        }
    }
}
