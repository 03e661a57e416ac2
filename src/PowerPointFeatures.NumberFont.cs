/*
 * Applies a digit font across the active presentation. It first styles slide number fields on
 * every slide, the slide master and each custom layout, then the leading digits of list paragraphs
 * in every text range. A failure in the first stage does not stop the second, and each text range
 * fails on its own.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        public void ChangeNumberFont(string digitFont)
        {
            dynamic ppt = ActivePresentation();
            if (ppt == null) return;
            try
            {
                foreach (dynamic slide in ppt.Slides)
                {
                    // Style slide number fields
                    StyleSlideNumberFont(slide.Shapes, digitFont);
                }
                StyleSlideNumberFont(ppt.SlideMaster.Shapes, digitFont);
                foreach (dynamic layout in ppt.SlideMaster.CustomLayouts)
                {
                    StyleSlideNumberFont(layout.Shapes, digitFont);
                }
            }
            catch { }

            // Also fix digits at the start of list paragraphs
            foreach (dynamic range in TextRanges(ppt))
            {
                try
                {
                    int count = range.Paragraphs.Count;
                    for (int pi = 1; pi <= count; pi++)
                    {
                        // Paragraph indexes start at 1, and each paragraph is fetched as its own
                        // range.
                        dynamic para = range.Paragraphs(pi, 1);
                        string t = para.Text ?? string.Empty;
                        int dc = AdlamText.ListPrefixDigitLength(t + " ");
                        if (dc > 0)
                        {
                            // Covers the counted digits plus one following character; for example,
                            // a count of 2 styles characters 1 to 3.
                            SetFont(para.Characters(1, dc + 1).Font, Settings.NumberFont);
                        }
                    }
                }
                catch { }
            }
        }
    }
}
