using System;
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        // Paragraph / frame direction.
        public void SetDirection(bool rtl)
        {
            foreach (dynamic tr in SelectedTexts(acceptWhole: false))
            {
                // Tries the paragraph collection first and the range itself if that throws. A
                // second failure is ignored.
                try { tr.Paragraphs.ParagraphFormat.TextDirection = rtl ? RTL : LTR; }
                catch
                {
                    try { tr.ParagraphFormat.TextDirection = rtl ? RTL : LTR; }
                    catch { }
                }
            }
        }

        // Re-store every paragraph that contains Adlam text with the configured font,
        // working on the selection or, when nothing is selected, on the whole presentation.
        public void FixDisplay()
        {
            dynamic pres = ActivePresentation();
            if (pres == null) return;
            // Without acceptWhole, a bare caret still counts as a target, so the whole
            // presentation is used only when nothing text-bearing is selected.
            List<dynamic> targets = SelectedTexts(acceptWhole: false);
            if (targets.Count == 0) targets = new List<dynamic>(TextRanges(pres));
            string font = Settings.Font;
            foreach (dynamic tr in targets)
            {
                int n = tr.Paragraphs.Count;
                for (int p = 1; p <= n; p++)
                {
                    dynamic para = tr.Paragraphs(p, 1);
                    string text = (string)para.Text;
                    // Paragraphs without Adlam keep their font and direction.
                    if (!AdlamText.ContainsAdlam(text)) continue;
                    MakeAdlam(para, font);
                }
            }
        }

        // Rewrite the text of a range run by run so that each run keeps its own formatting.
        // When the whole-text transform keeps the length, its result is sliced back onto the runs;
        // otherwise each run is transformed on its own.
        private static void TransformKeepingRuns(dynamic tr, Func<string, string> whole, Func<string, string> perRun)
        {
            string text = tr.Text ?? string.Empty;
            string fixedWhole = whole != null ? whole(text) : null;
            dynamic runs = tr.Runs();
            int nr = runs.Count;
            int pos = 0;
            // Slicing needs equal lengths. For example, "abcd" in runs of 2 and 2 takes [0,2) and
            // [2,4) of the result. Otherwise perRun, or whole when perRun is null, is applied to
            // each run's text.
            bool reshapeWhole = fixedWhole != null && fixedWhole.Length == text.Length;
            for (int r = 1; r <= nr; r++)
            {
                dynamic rn = tr.Runs(r, 1);
                string seg = rn.Text ?? string.Empty;
                string nw = reshapeWhole
                    ? fixedWhole.Substring(pos, Math.Min(seg.Length, fixedWhole.Length - pos))
                    : (perRun ?? whole)(seg);
                pos += seg.Length;
                // Only changed runs are written back.
                if (nw != seg) rn.Text = nw;
            }
        }
    }
}
