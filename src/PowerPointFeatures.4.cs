using appPowerPoint = Microsoft.Office.Interop.PowerPoint.Application;
using Point = System.Drawing.Point;
using Office = Microsoft.Office.Core;
using PP = Microsoft.Office.Interop.PowerPoint;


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
                    slide.HeadersFooters.SlideNumber.Visible = (int)Office.MsoTriState.msoTrue;
                }
                catch
                {
                }
                this.StyleSlideNumber(slide.Shapes);
            }
            try
            {
                this.StyleSlideNumber(presentation.SlideMaster.Shapes);
            }
            catch
            {
            }
            try
            {
                foreach (dynamic customLayout in presentation.SlideMaster.CustomLayouts)
                {
                    this.StyleSlideNumber(customLayout.Shapes);
                }
                
            }
            catch
            {
            }
        }
    }
}
