/*
 * Writes a numbered list prefix at the start of a slide paragraph, styles its numeral and sets the
 * paragraph right-to-left without a bullet.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        private static void SetPrefix(dynamic p, int n, char mark)
        {
            string prev = p.Text ?? string.Empty;
            bool utf16 = Utf16(p);
            string num = AdlamText.FormatNumber(n, 0) + mark;

            // The numeral is followed by an em space rather than a typed gap.
            int have = AdlamText.ListPrefixDigitLength(prev + " ");
            if (have > 0)
            {
                // The prefix spans the digits plus the mark and one separator, hence have + 2.
                string detected = prev.Substring(0, have + 2);
                dynamic range = p.Characters(1, Units(detected, utf16));
                string want = num + AdlamText.ListSpace;
                // Rewrites only if the range still holds the detected prefix and it differs from
                // the wanted one.
                if ((string)range.Text == detected && detected != want) range.Text = want;
            }
            else p.InsertBefore(num + AdlamText.ListSpace);

            try { dynamic r = p.Characters(1, Units(num, utf16)); SetFont(r.Font, Settings.NumberFont); }
            catch { }

            dynamic pf = p.ParagraphFormat;
            // Each step is tried separately so one failure doesn't skip the other.
            try { pf.Bullet.Visible = msoFalse; } catch { }
            try { pf.TextDirection = RTL; } catch { }
        }
    }
}
