/*
 * List numbering helpers for the Word add-in.
 *
 * ADLaM list templates are defined directly through Word COM calls (late binding):
 *
 *    ListTemplates.Add(true, name) ; ListLevel.NumberStyle = wdListNumberStyleArabic (0)
 *    ListLevel.NumberFormat = "%1{mark}"   ({mark} = ")" or ".")
 *    ListLevel.Font                        (set to the digit font)
 */

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// Ensure the document has an ADLaM list template for the given mark and return it.
        /// Reuses one already in the document if present; otherwise defines one via
        /// Word COM calls. Every level gets the configured digit font.
        /// </summary>
        private object AdlamListTemplate(object doc, char mark)
        {
            // Gives ADLaMParen or ADLaMDot, one template per mark.
            string name = "ADLaM" + (mark == ')' ? "Paren" : "Dot");

            // Reuse an existing template with the right name.
            try
            {
                foreach (dynamic existing in ((dynamic)doc).ListTemplates)
                {
                    if ((string)existing.Name == name)
                    {
                        // A reused template gets the current digit font again so it follows the
                        // setting.
                        WordFeatures.SetListFont(existing, Settings.DigitFont);
                        return existing;
                    }
                }
            }
            catch { /* fall through and create */ }

            // Reached when no template matched or the enumeration failed.
            dynamic lt = ((dynamic)doc).ListTemplates.Add(true, name);

            // All nine levels of the template.
            for (int lvl = 1; lvl <= 9; lvl++)
            {
                dynamic level = lt.ListLevels.Item(lvl);
                level.NumberStyle = 0; // wdListNumberStyleArabic
                // The RLO and PDF characters wrap the number so it reads right-to-left; if Word
                // rejects them, the plain format is used.
                try { level.NumberFormat = "\u202E%" + lvl + "\u202C" + mark; }
                catch { level.NumberFormat = "%" + lvl + mark; }
                level.TrailingCharacter = 0;
                level.StartAt = 1;
                level.Alignment = 0;
                // Each level indents 18 points more; e.g. level 3 has the number at 36 and text
                // and tab at 54.
                level.NumberPosition = 18f * (lvl - 1);
                level.TextPosition = 18f * lvl;
                level.TabPosition = 18f * lvl;
                // Each level restarts after the level above; level 1 gets 0.
                try { level.ResetOnHigher = lvl - 1; } catch { }
            }

            WordFeatures.SetListFont(lt, Settings.DigitFont);

            return lt;
        }

        /// <summary>Set every level's digit font, ignoring levels that refuse it.</summary>
        private static void SetListFont(object lt, string digitFont)
        {
            for (int lvl = 1; lvl <= 9; lvl++)
            {
                try
                {
                    SetAllSlots(((dynamic)lt).ListLevels.Item(lvl).Font, digitFont);
                }
                catch { }
            }
        }

        /// <summary>Whitespace test that also treats right-to-left marks, cell markers and non-breaking spaces as blank.</summary>
        private static bool IsBlank(string t)
        {
            return (t ?? string.Empty).Trim(new char[] { '\r', '\n', ' ', '\t', AdlamText.RLM, '\u0007', '\u00A0' }).Length == 0;
        }

        /// <summary>Sample ADLaM hierarchical label with every component set to 1.</summary>
        private static string Placeholder(int level)
        {
            // Index 0 is unused and indexes 1 to level are set, so level must not exceed 11; e.g.
            // level 3 sets vals[1..3].
            int[] vals = new int[12];
            for (int i = 1; i <= level; i++) vals[i] = 1;
            return AdlamText.ListBody(vals, level);
        }
    }
}
