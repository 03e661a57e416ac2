using System;

namespace AdlamOffice
{
	public partial class PowerPointFeatures
	{
		// Intercept Enter in a digit list paragraph and advance explicitly instead; an empty
		// item ends the list. Returns true when the keystroke was consumed.
		public bool HandleEnter(Action<Action> later)
		{
			dynamic sel = Selection();
			if (sel == null || (int)sel.Type != ppSelectionText) return false;
			dynamic caret = sel.TextRange2;
			// A non-empty selection gets the normal Enter.
			if ((int)caret.Length != 0) return false;
			dynamic range = sel.ShapeRange.Item(1).TextFrame2.TextRange;
			int pNum = ParagraphIndex(range, (int)caret.Start);
			dynamic para = range.Paragraphs(pNum, 1);
			string pText = (string)para.Text
				?? string.Empty;
			int pNumLen = AdlamText.ListPrefixDigitLength(pText + " ");
			Log.Write("PowerPoint Enter: paragraph " + pNum + ", list number " + (pNumLen > 0));
			if (pNumLen == 0) return false;
			bool utf16 = Utf16(para);
			// The prefix is the digits, the mark and one following character, measured in the
			// paragraph's units.
			int units = Units(pText.Substring(0, pNumLen + 2), utf16);
			// A caret inside the prefix gets the normal Enter.
			if ((int)caret.Start <
			    (int)para.Start + units)
				return false;
			// An empty item: drop its number, which ends the list.
			if (pText.Substring(pNumLen + 2).Trim('\r', '\n', ' ', '\t', '\v').Length == 0)
			{
				// The keystroke is consumed. The empty item loses its prefix, and no new paragraph
				// is made.
				para.Characters(1, units).Delete();
				return true;
			}
			double prev;
			AdlamText.TryParseNumber(pText.Substring(0, pNumLen), out prev);
			int next = (int)prev + 1;
			char mark = pText[pNumLen];
			// Not consumed, so Enter still splits the paragraph. Afterwards the new paragraph is
			// numbered prev + 1 with the same mark; for example, item 4 gives 5.
			later(() => ContinueListNumbering(next, mark));
			return false;
		}
	}
}
