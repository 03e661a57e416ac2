/*
 * Writes a list prefix (number body plus mark) at the start of a Word paragraph, then styles it.
 * If a prefix is already there, it is replaced only when it differs, and a tab after it becomes
 * AdlamText.ListSpace; otherwise the prefix and ListSpace are inserted.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        private void SetPrefix(dynamic p, string body, char mark)
        {
            string text = p.Range.Text ?? string.Empty;
            int prefixLength = AdlamText.ListPrefixDigitLength(text);
            string numberAndMark = body + mark;
            if (prefixLength > 0)
            {
                // Takes the detected prefix length plus one more character, the mark's position.
                string current = text.Substring(0, prefixLength + 1);
                if (current != numberAndMark)
                {
                    dynamic range = PrefixRange(p, current);
                    if (range != null)
                    {
                        range.Text = numberAndMark;
                    }
                }
                // Reads the character right after the mark; for example, prefixLength 2 checks
                // index 3.
                if (text[prefixLength + 1] == '\t')
                {
                    dynamic tabRange = PrefixRange(p, numberAndMark + "\t");
                    if (tabRange != null)
                    {
                        tabRange.Text = numberAndMark + AdlamText.ListSpace;
                    }
                }
            }
            else
            {
                p.Range.InsertBefore(numberAndMark + AdlamText.ListSpace);
            }
            StyleTextListParagraph(p, numberAndMark);
        }

        private void StyleTextListParagraph(dynamic p, string numberAndMark)
        {
            // Each styling step has its own try, so a failed reading-order change still lets the
            // font step run; errors are ignored.
            try
            {
                p.Range.ParagraphFormat.ReadingOrder = RtlOrder;
            }
            catch
            {
            }
            try
            {
                dynamic range = PrefixRange(p, numberAndMark);
                if (range != null)
                {
                    SetAllSlots(range.Font, Settings.NumberFont);
                }
            }
            catch
            {
            }
        }
    }
}
