/*
 * Holds the shared state and COM helpers for the PowerPoint side: enum constants, the application
 * object passed to the constructor, null-returning lookups of the active presentation and
 * selection, font setting across script slots, and a walk over the text of every slide, its layout
 * and the masters.
 */
using System;
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        const int RTL = 2;
        const int LTR = 1;
        const int msoTrue = -1, msoFalse = 0;
        const int ppSelectionText = 3, ppSelectionShapes = 2;
        const int msoPlaceholder = 14;
        const int PhSlideNumber = 13;
        readonly dynamic app;
        readonly HashSet<string> applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string lastShape = string.Empty, lastFixKey = string.Empty;
        public PowerPointFeatures(object application) { app = application; }

        dynamic ActivePresentation()
        {
            // Returns null both when no presentation is open and when the COM call throws, so
            // callers only need to test for null.
            try { return (app.Presentations.Count > 0) ? app.ActivePresentation : null; }
            catch { return null; }
        }
        dynamic Selection()
        {
            try { return app.ActiveWindow.Selection; } catch { return null; }
        }

        static void SetFont(dynamic font2, string name)
        {
            // Each slot is set in its own try so that a property the font object lacks does not
            // skip the rest.
            try { font2.Name = name; } catch { }
            try { font2.NameComplexScript = name; } catch { }
            try { font2.NameOther = name; } catch { }
            try { font2.NameAscii = name; } catch { }
        }

        static IEnumerable<dynamic> TextRanges(object pres)
        {
            for (int s = 1; s <= Convert.ToInt32(((dynamic)pres).Slides.Count); s++)
            {
                dynamic slide = ((dynamic)pres).Slides[s];
                foreach (var t in ShapeTexts(slide.Shapes)) yield return t;
                dynamic layout = slide.CustomLayout;
                foreach (var t in ShapeTexts(layout.Shapes)) yield return t;
                // The masters sit inside the slide loop, so with three slides each master's shapes
                // are yielded three times.
                foreach (dynamic master in new[] { ((dynamic)pres).SlideMaster, ((dynamic)pres).NotesMaster, ((dynamic)pres).HandoutMaster })
                    foreach (var t in ShapeTexts(master.Shapes)) yield return t;
            }
        }

        static IEnumerable<dynamic> ShapeTexts(dynamic shapes)
        {
            for (int i = 1; i <= Convert.ToInt32(shapes.Count); i++)
            {
                foreach (dynamic text in ShapeText(shapes[i])) yield return text;
            }
        }
    }
}
