namespace AdlamOffice
{
	public partial class WordFeatures
	{
		// Strips the Word-inherent trailing empty paragraph (the last paragraph
		// of any document always has a terminating mark) so region concatenation
		// doesn't accumulate extra blank lines between paragraphs.
		static void RemoveTrailingEmptyParagraph(dynamic story)
		{
			try
			{
				int paraCount = (int)story.Paragraphs.Count;
				// With fewer than two paragraphs nothing is removed.
				if (paraCount < 2) return;
				var last = story.Paragraphs.Item(paraCount);
				// A last paragraph made only of CR, LF and spaces counts as empty.
				if (((string)last.Range.Text).Trim(new char[] { '\r', '\n', ' ' }).Length == 0)
				{
					var rng = story.Paragraphs.Item(paraCount - 1).Range.Duplicate;
					// The mark ending the second-to-last paragraph is deleted, which merges the
					// empty last paragraph into it.
					rng.SetRange((int)rng.End - 1, (int)rng.End);
					rng.Delete();
				}
			}
			catch { }
		}
	}

}
