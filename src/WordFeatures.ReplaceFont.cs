/*
 * Rewrites text in a Word range so that any text in one of the configured digit fonts takes the
 * new font, matching and replacing formatting only.
 */
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        private static void ReplaceFont(dynamic range, string newFont)
        {
            foreach (string font in Settings.DigitFonts)
            {
                if (font == newFont) { continue; }
                // A duplicate is searched so Find does not move the caller's range.
                dynamic rn = range.Duplicate;
                var f = rn.Find;
                f.ClearFormatting();
                f.Replacement.ClearFormatting();
                // Empty text with Format set matches by font alone.
                f.Text = "";
                f.Replacement.Text = "";
                f.Font.Name = font;
                f.Replacement.Font.Name = newFont;
                f.Format = true;
                f.Forward = true;
                // Search stops at the range end instead of wrapping.
                f.Wrap = 0;
                try
                {
                    // Failures are swallowed so later fonts still get replaced.
                    f.Execute(Replace: ReplaceAll);
                }
                catch
                {
                }
            }
        }
    }
}
