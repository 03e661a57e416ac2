/*
 * Sets the selection's paragraph direction, falling back to setting its reading order when the
 * direction command fails.
 */
namespace AdlamOffice
{
    /// <summary>
    /// Right-to-left and left-to-right paragraph direction.
    /// </summary>
    public partial class WordFeatures
    {
        public void SetParagraphDirection(bool rtl)
        {
            try
            {
                if (rtl) app.Selection.RtlPara();
                else app.Selection.LtrPara();
            }
            catch
            {
                // Any exception above lands here; rtl picks RtlOrder or LtrOrder.
                app.Selection.ParagraphFormat.ReadingOrder = rtl ? RtlOrder : LtrOrder;
            }
        }
    }
}
