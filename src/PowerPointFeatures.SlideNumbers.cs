/*
 * Shows and styles slide numbers on the slides of the active presentation, then on its slide
 * master and custom layouts.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        public void SlideNumbers()
        {
            dynamic presentation = this.ActivePresentation();
            if (presentation == null)
                return;
            foreach (dynamic slide in presentation.Slides)
            {
                try
                {
                    // If showing the number fails, the error is ignored and the slide is still
                    // styled.
                    slide.HeadersFooters.SlideNumber.Visible = msoTrue;
                }
                catch
                {
                }
                StyleSlideNumber(slide.Shapes);
            }
            try
            {
                StyleSlideNumber(presentation.SlideMaster.Shapes);
            }
            catch
            {
            }
            try
            {
                // One try wraps this whole loop, so a failure on one layout skips the layouts
                // after it.
                foreach (dynamic customLayout in presentation.SlideMaster.CustomLayouts)
                {
                    StyleSlideNumber(customLayout.Shapes);
                }
                
            }
            catch
            {
            }
        }
    }
}
