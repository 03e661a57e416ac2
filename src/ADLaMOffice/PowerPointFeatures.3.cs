using System;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        public void Renumber()
        {
            foreach (dynamic aShape in this.SelectedTexts(true))
            {
                var aTextRange = this.TextOfShapeOf(aShape) ?? aShape;
                int count = aTextRange.Paragraphs.Count;
                int number = 0;
                for (int i = 1; i <= count; i++)
                {
                    if (this.HasPrefix(aTextRange, i))
                    {
                        var paragraph = aTextRange.Paragraphs(i, 1);
                        string text = paragraph.Text;
                        this.SetPrefix(paragraph, ++number, text[AdlamText.ListPrefixDigitLength(text + " ")]);
                    }
                    else if (((string)aTextRange.Paragraphs(i, 1).Text).Trim(new char[] { '\r', '\n', ' ', '\t', '\v' }).Length > 0)
                    {
                        number = 0;
                    }
                }
            }
        }
    }
}
