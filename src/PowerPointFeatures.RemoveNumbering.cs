/*
 * Removes typed list markers from each selected text range, paragraph by paragraph, tries to hide
 * bullets, then calls Renumber once after all ranges.
 */
using System;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        /// <summary>Strip manually typed list markers from the selected paragraphs, hide their
        /// bullets, then renumber.</summary>
        public void RemoveNumbering()
        {
            foreach (dynamic textRange in SelectedTexts(true))
            {
                dynamic shape = TextOfShapeOf(textRange) ?? textRange;
                int start = ParagraphIndex(shape, (int)textRange.Start);
                // The last character is Start + Length - 1, clamped so an empty selection resolves
                // to the paragraph at Start.
                int end = ParagraphIndex(shape, (int)textRange.Start + Math.Max(0, (int)textRange.Length - 1));

                for (int i = start; i <= end; i++)
                {
                    dynamic para = shape.Paragraphs(i, 1);
                    string text = para.Text ?? string.Empty;
                    int bodyStart = AdlamText.ListPrefixDigitLength(text + " ");
                    if (bodyStart > 0)
                    {
                        // The count passed to Characters is worked out by Units from the first
                        // bodyStart + 2 characters of the text.
                        para.Characters(1, Units(text.Substring(0, bodyStart + 2), Utf16(para))).Delete();
                    }
                    // Any error from hiding the bullet is swallowed, so the loop goes on to the
                    // next paragraph.
                    try
                    {
                        shape.Paragraphs(i, 1).ParagraphFormat.Bullet.Visible = msoFalse;
                    }
                    catch
                    {
                    }
                }
            }
            Renumber();
        }
    }
}
