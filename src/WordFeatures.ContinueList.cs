namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// Puts a placeholder number of the given level and the mark at the start of the
        /// current paragraph; does nothing when the paragraph already starts with a number.
        /// Then styles the paragraph and renumbers the list.
        /// </summary>
        public void ContinueList(int level, char mark)
        {
            dynamic selection = this.app.Selection;
            dynamic range = selection.Paragraphs.First.Range;
            string selText = (string)range.Text;
            // A paragraph that already starts with a number is left untouched.
            if (AdlamText.ListPrefixDigitLength(selText ?? string.Empty) > 0)
                return;

            string placeholder = Placeholder(level) + mark;
            // With a bare caret at the paragraph start, the text is typed so the caret ends after
            // the prefix. Otherwise it is inserted without moving the selection.
            if ((int)selection.Start == (int)range.Start && (int)selection.End == (int)selection.Start)
                selection.TypeText(placeholder + AdlamText.ListSpace);
            else
                range.InsertBefore(placeholder + AdlamText.ListSpace);
            this.StyleTextListParagraph(selection.Paragraphs.First, placeholder);
            // The block is renumbered only after the paragraph is styled.
            this.RenumberBlock(selection.Paragraphs.First);
        }
    }
}
