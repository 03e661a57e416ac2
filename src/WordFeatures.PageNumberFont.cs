/*
 * Changes the fonts of ADLaM number text in the active Word document and returns how many fields
 * it changed, or 0 when no document is open. It walks every story range and its linked ranges,
 * giving page fields the number font and digit fields the matching digit font. If there is a digit
 * font, it is also applied to three named list templates. Typed list prefixes in paragraphs get
 * the number font, and then all fields are updated. Everything runs inside one undo step, which is
 * closed in the finally block even when a step throws.
 */
namespace AdlamOffice {
    public partial class WordFeatures {
        // When the page-number font changes, page fields, digit fields,
        // the ADLaM list templates and typed list prefixes follow it.
        public int ChangePageNumberFont(string numberFont)
        {
            dynamic doc = ActiveDocOrNull();
            if (doc == null)
            {
                return 0;
            }
            // Digit fields and list templates use this derived font, while page fields and typed
            // prefixes use numberFont itself.
            string digitFont = Settings.DigitFontFor(numberFont);
            int changed = 0;
            bool undoStarted = BeginUndo("ADLaM Number Font");
            try
            {
                foreach (dynamic range in doc.StoryRanges)
                {
                    dynamic story = range;
                    // Ends when NextStoryRange yields null or throws.
                    while (story != null)
                    {
                        foreach (dynamic field in story.Fields)
                        {
                            string text = string.Empty;
                            string name = string.Empty;
                            try { text = field.Code.Text; } catch { }
                            // The font name is read from the field code's first character, so it
                            // decides how the whole field is classed.
                            try { name = (string)(field.Code.Characters.First.Font.Name ?? string.Empty); } catch { }
                            string target = null;
                            // A digit zero in the code takes priority: such a field gets
                            // numberFont even if its first character has an "ADLaM Office Digits"
                            // font.
                            if (text.Contains(AdlamText.FromCodePoint(AdlamText.DigitZero)))
                            {
                                target = numberFont;
                            }
                            else if (name.StartsWith("ADLaM Office Digits"))
                            {
                                target = digitFont;
                            }
                            // If digitFont is null, digit fields also get a null target and are
                            // skipped, so they are not counted.
                            if (target == null)
                            {
                                continue;
                            }
                            SetAllSlots(field.Code.Font, target);
                            try
                            {
                                // The result is set in its own try, so a field whose result font
                                // can't be set is still counted.
                                SetAllSlots(field.Result.Font, target);
                            }
                            catch { }
                            changed++;
                        }
                        try
                        {
                            story = story.NextStoryRange;
                        }
                        catch
                        {
                            story = null;
                        }
                    }
                }
                if (digitFont != null)
                {
                    try
                    {
                        foreach (dynamic list in doc.ListTemplates)
                        {
                            string listName = list.Name;
                            if (listName == "ADLaMDot" || listName == "ADLaMParen" || listName == "ADLaMMulti")
                            {
                                SetListFont(list, digitFont);
                            }
                        }
                    }
                    catch { }
                }
                foreach (dynamic paragraph in doc.Paragraphs)
                {
                    string itemText = paragraph.Range.Text ?? string.Empty;
                    int prefixDigits = AdlamText.ListPrefixDigitLength(itemText);
                    if (prefixDigits == 0)
                    {
                        continue;
                    }
                    // The prefix range covers the prefix digits plus the one character after them;
                    // for example, a prefix of 2 digits gives a 3-character substring.
                    dynamic prefixRange = PrefixRange(paragraph, itemText.Substring(0, prefixDigits + 1));
                    if (prefixRange != null)
                    {
                        SetAllSlots(prefixRange.Font, numberFont);
                    }
                }
                try
                {
                    // Updating the fields lets their results be rebuilt after the code fonts have
                    // changed.
                    doc.Fields.Update();
                }
                catch { }
            }
            finally
            {
                EndUndo(undoStarted);
            }
            Log.Write("Number font -> " + numberFont + ", fields changed: " + changed);
            return changed;
        }
    }
}
