/*
 * Builds a right-to-left WordprocessingML 2003 paragraph that shows the page number, and
 * optionally the page count, in Adlam digits through nested Word fields. AdlamNumberFields emits
 * one digit field per position, from the most significant position down. DigitField hides
 * positions above the number's length, and AdlamDigitChain picks the Adlam glyph by testing the
 * value that DigitValue extracts. Field wraps each piece in begin, separate and end markers.
 */
using System;
using System.Text;
namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// Adds d to DigitZero, so d is expected to be 0 to 9.
        /// </summary>
        public void TypeDigit(int d) => app.Selection.TypeText(AdlamText.FromCodePoint(AdlamText.DigitZero + d));

        /// <summary>
        /// The ampersand is replaced first so the entities added afterwards are not escaped a
        /// second time.
        /// </summary>
        private static string Esc(string s) => s.Replace("&", "&amp;")
                                               .Replace("<", "&lt;")
                                               .Replace(">", "&gt;")
                                               .Replace("\"", "&quot;");

        private static string RunProps()
        {
            string f = Esc(Settings.NumberFont);
            return "<w:rPr><w:rFonts w:ascii=\"" + f + "\" w:h-ansi=\"" + f + "\" w:cs=\"" + f + "\" w:fareast=\"" + f + "\"/></w:rPr>";
        }
        private static string Instr(string code) =>
            "<w:r>" + RunProps() + "<w:instrText xml:space=\"preserve\">" + Esc(code) + "</w:instrText></w:r>";
        private static string FldChar(string type) => "<w:r>" + RunProps() + "<w:fldChar w:fldCharType=\"" + type + "\"/></w:r>";
        private static string TextRun(string t) => "<w:r>" + RunProps() + "<w:t xml:space=\"preserve\">" + Esc(t) + "</w:t></w:r>";

        /// <summary>
        /// Parts that already start with "&lt;w:r", including nested fields, are copied as they
        /// are, and any other string becomes instruction text. The "0" is only the shown result
        /// until Word updates the field.
        /// </summary>
        private static string Field(params string[] parts)
        {
            var sb = new StringBuilder(FldChar("begin"));
            foreach (string p in parts)
                sb.Append(p.StartsWith("<w:r") ? p : Instr(p));
            sb.Append(FldChar("separate")).Append(TextRun("0")).Append(FldChar("end"));
            return sb.ToString();
        }

        private static string DigitValue(string source, int k)
        {
            // For page 47 and k = 1, MOD(INT(47/10),10) gives 4, and for k = 0, MOD(47,10) gives
            // 7.
            if (k == 0) return Field(" = MOD(", Field(" " + source + " "), ",10) \\# 0 ");
            return Field(" = MOD(INT(", Field(" " + source + " "), "/" + (int)Math.Pow(10, k) + "),10) \\# 0 ");
        }

        private static string AdlamDigitChain(string source, int k, int d)
        {
            string digit = AdlamText.FromCodePoint(AdlamText.DigitZero + d);
            // The recursion stops at 8, whose false branch is nine, so one chain holds nine IF
            // fields.
            string inner = (d == 8) ? AdlamText.FromCodePoint(AdlamText.DigitNine) : AdlamDigitChain(source, k, d + 1);
            return Field(" IF ", DigitValue(source, k), " = " + d + " \"" + digit + "\" \"", inner, "\" ");
        }

        private static string DigitField(string source, int k)
        {
            if (k == 0) return AdlamDigitChain(source, 0, 0);
            int scale = (int)Math.Pow(10, k);
            // Position k is shown only when the number exceeds 10^k − 1, which drops leading
            // zeros, while position 0 is always shown.
            return Field(" IF ", Field(" " + source + " "), " > " + (scale - 1) + " \"", AdlamDigitChain(source, k, 0), "\" \"\" ");
        }

        private static string AdlamNumberFields(string source)
        {
            var sb = new StringBuilder();
            for (int k = MaxPageDigits - 1; k >= 0; k--)
                sb.Append(DigitField(source, k));
            return sb.ToString();
        }

        private static string PageNumberXml(bool withTotal, string align)
        {
            string inner = AdlamNumberFields("PAGE");
            if (withTotal) inner = inner + TextRun(" / ") + AdlamNumberFields("NUMPAGES");
            return "<?xml version=\"1.0\" standalone=\"yes\"?>"
                + "<w:wordDocument xmlns:w=\"http://schemas.microsoft.com/office/word/2003/wordml\"><w:body>"
                + "<w:p><w:pPr><w:bidi/><w:jc w:val=\"" + align + "\"/></w:pPr>"
                + inner
                + "</w:p>"
                + "</w:body></w:wordDocument>";
        }
    }
}
