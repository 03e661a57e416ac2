/*
 * Reads the current PowerPoint selection through late-bound calls, reporting whether it is text
 * and what that text is, with a failing property access treated as no text.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        /// <summary>
        /// The selected text (text inside a shape).
        /// </summary>
        public string SelectedWord()
        {
            dynamic sel = Selection();

            try
            {
                if (null != sel &&
                    (int)sel.Type == ppSelectionText)
                {
                    // A null Text becomes empty before trimming, so the result is never null.
                    return (((string)sel.TextRange2.Text) ?? string.Empty).Trim();
                }
            }
            catch { }

            return string.Empty;
        }

        public bool TextIsSelected()
        {
            dynamic sel = Selection();

            try
            {
                // Applies the same test as SelectedWord.
                return null != sel &&
                    (int)sel.Type == ppSelectionText;
            }
            catch { return false; }
        }
    }
}
