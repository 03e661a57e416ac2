/*
 * Turns the selected paragraphs into an ADLaM-numbered multilevel list, or into a plain numbered
 * list when no digit font is found for the number font setting. It removes typed number prefixes,
 * then reuses or builds a nine-level list template, sets its font and applies it to the selection.
 * All of this sits inside one undo step that is closed in the finally block, even on error.
 */
using System;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        public void ApplyMultilevelList()
        {
            dynamic doc = ActiveDocOrNull();
            if (doc == null)
            {
                return;
            }
            if (Settings.DigitFontFor(Settings.NumberFont) == null)
            {
                // no ADLaM font installed to number with - fall back to a plain list
                NumberSelectedParagraphs('.');
                return;
            }
            bool undo = BeginUndo("ADLaM Multilevel List");
            try
            {
                StripTypedPrefixes(app.Selection.Range);
                dynamic t = null;
                try
                {
                    // Looking the template up by name means its levels are built only once per
                    // document. If enumerating the templates throws, t stays null and a new
                    // template is added.
                    foreach (dynamic cand in doc.ListTemplates)
                    {
                        if ((string)cand.Name == "ADLaMMulti") { t = cand; break; }
                    }
                }
                catch
                {
                }
                if (t == null)
                {
                    t = doc.ListTemplates.Add(true, "ADLaMMulti");
                    string pattern = string.Empty;
                    for (int n = 1; n <= 9; n++)
                    {
                        // The pattern grows on each pass, so level 3 gets "%1.%2.%3.", which shows
                        // every ancestor's number before its own.
                        pattern = pattern + "%" + n + ".";
                        dynamic lv = t.ListLevels.Item(n);
                        lv.NumberStyle = 0;
                        try
                        {
                            lv.NumberFormat = "\u202E" + pattern + "\u202C";
                        }
                        catch (Exception fe)
                        {
                            // Word rejected the direction characters - fall back to the plain pattern.
                            Log.Write("Multilevel: level " + n + " format without direction mark (" + fe.Message + ")");
                            lv.NumberFormat = pattern;
                        }
                        lv.TrailingCharacter = 0;       // wdTrailingTab
                        lv.StartAt = 1;
                        lv.Alignment = 0;               // left
                        // strictly widening indents at every level
                        float pos = 18f * (n - 1);
                        float tab = pos + 18f + 10f * (n - 1);
                        lv.NumberPosition = pos;
                        lv.TextPosition = tab;
                        lv.TabPosition = tab;
                        try
                        {
                            // Level 1 gets 0. Each deeper level restarts when the level directly
                            // above it advances.
                            lv.ResetOnHigher = n - 1;   // restarts after the level above
                        }
                        catch (Exception be)
                        {
                            Log.Write("Multilevel: level " + n + " restart setting failed (" + be.Message + ")");
                        }
                    }
                }
                // The font is applied on every call, so a reused template also picks up the
                // current digit font setting.
                SetListFont(t, Settings.DigitFont);
                dynamic range = app.Selection.Range;
                range.ParagraphFormat.ReadingOrder = RtlOrder;
                bool hadList = false;
                // If the list type can't be read, the selection is treated as having no list.
                try { hadList = (int)range.ListFormat.ListType != 0; }
                catch
                {
                }
                try
                {
                    // The previous list is continued only when the selection had no list, so an
                    // existing list restarts. The fallback call passes the same template and flag
                    // positionally.
                    range.ListFormat.ApplyListTemplateWithLevel(ListTemplate: t, ContinuePreviousList: !hadList,
                        ApplyTo: 0, DefaultListBehavior: 2);   // wdWord10ListBehavior
                }
                catch
                {
                    range.ListFormat.ApplyListTemplate(t, !hadList, 0);
                }
                // Log the resulting level and number of each paragraph.
                try
                {
                    foreach (dynamic pg in app.Selection.Range.Paragraphs)
                    {
                        Log.Write("Multilevel applied: level " + (int)pg.Range.ListFormat.ListLevelNumber + ", number '" + Plain((string)pg.Range.ListFormat.ListString) + "'");
                    }
                }
                catch
                {
                }
                // Returning here still runs the finally block, so EndUndo always pairs with
                // BeginUndo. Errors are logged and then rethrown.
                return;
            }
            catch (Exception ex)
            {
                Log.Error("ApplyMultilevelList", ex);
                throw;
            }
            finally
            {
                EndUndo(undo);
            }
        }
    }
}
