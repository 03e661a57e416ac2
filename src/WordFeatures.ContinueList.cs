namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// 現在の段落の先頭に、指定レベルのプレースホルダ番号とマークを入れる。
        /// 段落が既に番号で始まっている場合は何もしない。
        /// 入力後、段落の書式を整えて番号を振り直す。
        /// </summary>
        public void ContinueList(int level, char mark)
        {
            dynamic selection = this.app.Selection;
            dynamic range = selection.Paragraphs.First.Range;
            string selText = (string)range.Text;
            if (AdlamText.ListPrefixDigitLength(selText ?? string.Empty) > 0)
                return;

            string placeholder = Placeholder(level) + mark;
            if ((int)selection.Start == (int)range.Start && (int)selection.End == (int)selection.Start)
                selection.TypeText(placeholder + '\u2003');
            else
                range.InsertBefore(placeholder + '\u2003');
            this.StyleTextListParagraph(selection.Paragraphs.First, placeholder);
            this.RenumberBlock(selection.Paragraphs.First);
        }
    }
}
