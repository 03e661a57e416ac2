namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        /// <summary>
        /// The selected text (text inside a shape).
        /// </summary>
        public string SelectedWord()
        {
            dynamic app = Selection();

            try
            {
                if (null != app &&
                    (int)app.Type == ppSelectionText)
                {
                    return (((string)app.TextRange2.Text) ?? string.Empty).Trim();
                }
            }
            catch { }

            return string.Empty;
        }

        public bool TextIsSelected()
        {
            dynamic app = Selection();

            try
            {
                return null != app &&
                    (int)app.Type == ppSelectionText;
            }
            catch { return false; }
        }
    }
}
