/*
 * Turns the selected paragraphs into a right-to-left numbered list built from an ADLaM list
 * template, as one undo step, or falls back to plain numbering when the number font has no digit
 * font.
 */
namespace AdlamOffice
{
	public partial class WordFeatures
	{
		public void ApplyAdlamList(char mark)
		{
			dynamic doc = ActiveDocOrNull();
			if (doc == null)
				return;
			if (Settings.DigitFontFor(Settings.NumberFont) == null)
			{
				NumberSelectedParagraphs(mark);
				return;
			}
			bool undoStarted = BeginUndo("ADLaM Numbered List");
			try
			{
				// Clears typed prefixes before the template is applied.
				StripTypedPrefixes(app.Selection.Range);
				dynamic template = AdlamListTemplate(doc, mark);
				dynamic range = app.Selection.Range;
				range.ParagraphFormat.ReadingOrder = RtlOrder;
				bool alreadyList = false;
				try
				{
					// A non-zero ListType marks an existing list, so it is not continued from a
					// previous one.
					alreadyList = (int)range.ListFormat.ListType != 0;
				}
				catch
				{
				}
				try
				{
					// ApplyTo: whole list; DefaultListBehavior: Word 10 list behavior
					range.ListFormat.ApplyListTemplateWithLevel(ListTemplate: template, ContinuePreviousList: !alreadyList, ApplyTo: 0, DefaultListBehavior: 2);
				}
				catch
				{
					// Retries with positional arguments if the named-argument call throws.
					range.ListFormat.ApplyListTemplate(template, !alreadyList, 0);
				}
			}
			finally
			{
				EndUndo(undoStarted);
			}
		}
	}
}
