namespace AdlamOffice
{
    public partial class WordFeatures
    {
        // Convert digits between western and ADLaM.
        //   toAdlam = true  -> change western digits to ADLaM digits
        //   toAdlam = false -> change ADLaM digits to western digits
        // Replaces every occurrence in the selection, or the whole document
        // if nothing is selected.
        public void ConvertDigits(bool toAdlam)
        {
            dynamic doc = ActiveDocOrNull();
            if (doc == null) return; // no document to work on

            // If nothing selected, apply to the whole document.
            dynamic selection = app.Selection;
            bool noSelection = ((int)selection.Start == (int)selection.End);
            dynamic target = noSelection ? doc.Content : selection.Range;
            // The text is read once before any replacement; a digit is searched for only if it
            // appears in this text, so most of the ten passes are skipped.
            string src = target.Text ?? string.Empty;

            // Build per-digit replacements
            bool undoStarted = BeginUndo("ADLaM Digits");
            try
            {
                // Screen updating is off during the passes; finally turns it back on and closes
                // the undo record even if a replace throws.
                app.ScreenUpdating = false;
                for (int i = 0; i <= 9; i++)
                {
                    string western = ((char)('0' + i)).ToString();
                    // ADLaM digits are consecutive from DigitZero, so digit i is DigitZero + i;
                    // e.g. i = 7 gives DigitZero + 7.
                    string adlam = AdlamText.FromCodePoint(AdlamText.DigitZero + i);

                    // Western -> ADLaM: replace plain digit with glyph
                    if (toAdlam && src.Contains(western))
                        FindReplace(target, western, adlam, ReplaceAll);
                    // ADLaM -> Western: replace glyph with plain digit
                    if (!toAdlam && src.Contains(adlam))
                        FindReplace(target, adlam, western, ReplaceAll);
                }
            }
            finally
            {
                app.ScreenUpdating = true;
                EndUndo(undoStarted);
            }
        }

        // Returns the selected text with surrounding whitespace trimmed.
        public string SelectedWord()
        {
            dynamic range = TargetRange();
            return ((string)range.Text ?? string.Empty).Trim();
        }

        public void CapitalizeSelectedWord()
        {
            dynamic range = TargetRange();
            string original = (string)range.Text ?? string.Empty;
            // Treat trailing space and NBSP (A0) as "not part of the word";
            // the trailing whitespace is preserved on output.
            string kept = original.TrimEnd(' ', '\u00A0');
            // The rewritten word replaces the selection.
            string fixedWord = AdlamText.AdlamNameFix(kept);
            // null means no correction applies, and nothing is changed.
            if (fixedWord == null) return;

            dynamic dup = range.Duplicate;
            // Ends the copy before the trimmed trailing characters so they stay; e.g. "word  " (6
            // chars, 2 trailing) ends 2 before range.End.
            dup.SetRange((int)range.Start, (int)range.End - (original.Length - kept.Length));

            // Writes only if the shortened range still reads exactly the trimmed word, so a
            // mismatch between range positions and string length leaves the text untouched.
            if ((string)dup.Text == kept)
                dup.Text = fixedWord;
        }
    }
}
