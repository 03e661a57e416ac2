/*
 * For each slide-number placeholder in the shapes whose text font begins with ADLaM Office Digits,
 * sets the given digit font; shapes that throw are skipped.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        private static void StyleSlideNumberFont(dynamic shapes, string digitFont)
        {
            foreach (dynamic shape in shapes) {
                try {
                    if ((int)shape.Type == msoPlaceholder
                        && (int)shape.PlaceholderFormat.Type == PhSlideNumber) {
                        dynamic range = shape.TextFrame2.TextRange;
                        string fontName = range.Font.Name;
                        // A prefix match, so any font name starting with ADLaM Office Digits
                        // counts; other fonts stay untouched.
                        if (fontName != null && fontName.StartsWith("ADLaM Office Digits")) {
                            SetFont(range.Font, digitFont);
                        }
                    }
                } catch { /* best effort: some placeholders lack text ranges */ }
            }
        }
    }
}
