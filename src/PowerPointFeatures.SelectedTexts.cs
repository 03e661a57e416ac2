/*
 * Gathers text ranges from the current PowerPoint selection and sets a range to right-to-left with
 * a given font.
 */
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        private List<object> SelectedTexts(bool acceptWhole)
        {
            List<object> texts = new List<object>();
            dynamic sel = Selection();
            if (sel == null) { return texts; }
            int st = sel.Type;
            if (st == ppSelectionText)
            {
                dynamic tr = sel.TextRange2;
                // With acceptWhole set, an empty text selection widens to the text of every
                // selected shape; if walking the shapes throws, the empty range is kept.
                if ((int)tr.Length == 0 && acceptWhole)
                {
                    try { foreach (dynamic sh in sel.ShapeRange) { texts.AddRange(ShapeText(sh)); } }
                    catch { texts.Add(tr); }
                }
                else
                {
                    texts.Add(tr);
                }
            }
            else if (st == ppSelectionShapes)
            {
                foreach (dynamic sh in sel.ShapeRange) { texts.AddRange(ShapeText(sh)); }
            }
            return texts;
        }

        private static void MakeAdlam(dynamic tr, string font)
        {
            // Each setting is tried separately, so a failed direction change still lets the font
            // apply.
            try { tr.ParagraphFormat.TextDirection = RTL; } catch { }
            try { SetFont(tr.Font, font); } catch { }
        }
    }
}
