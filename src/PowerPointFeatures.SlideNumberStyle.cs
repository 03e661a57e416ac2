namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        // Style every slide-number placeholder in the given shapes collection so it
        // shows in Adlam: right-to-left paragraph direction, a leading
        // right-to-left override mark and the digit font.
        private static void StyleSlideNumber(dynamic shapes)
        {
            foreach (dynamic shape in shapes)
            {
                try
                {
                    if ((int)shape.Type != msoPlaceholder || (int)shape.PlaceholderFormat.Type != PhSlideNumber)
                    {
                        continue;
                    }
                    dynamic textRange = shape.TextFrame2.TextRange;
                    try
                    {
                        // A failed direction change does not stop the mark and font steps.
                        textRange.ParagraphFormat.TextDirection = RTL;
                    }
                    catch
                    {
                    }
                    string text = textRange.Text ?? string.Empty;
                    // The mark is inserted only when the text does not already start with it, so
                    // repeated runs do not stack marks.
                    if (text.Length == 0 || text[0] != '\u202e')
                    {
                        textRange.InsertBefore("\u202e");
                    }
                    SetFont(textRange.Font, Settings.DigitFont);
                }
                catch
                {
                }
            }
        }
    }
}
