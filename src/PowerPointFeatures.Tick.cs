/*
 * Each call runs ApplyMode on open presentations whose FullName isn't yet in applied, then passes
 * the text of a newly selected shape to MakeAdlam unless its direction equals RTL.
 */
namespace AdlamOffice
{
    /// <summary>
    /// PowerPoint add-in via late binding (no build dependency on VSTO PIA).
    /// </summary>
    public partial class PowerPointFeatures
    {
        public void Tick()
        {
            // Any exception is swallowed, so a failure just ends this tick.
            try
            {
                // apply to new presentations
                foreach (dynamic pres in app.Presentations)
                {
                    string key = pres.FullName;
                    if (applied.Contains(key)) continue;
                    ApplyMode(pres);
                }

                // selection sync
                dynamic sel = Selection();
                if (sel == null || (int)sel.Type != ppSelectionText) return;

                dynamic shape = sel.ShapeRange.Item(1);
                string slide = (string)shape.Parent.Name;
                string id = slide + "/" + (string)shape.Name;
                // Staying on the same shape skips it, so the text is handled once per selection
                // change rather than on every tick.
                if (id == lastShape) return;
                lastShape = id;

                dynamic tr = shape.TextFrame2.TextRange;
                if ((int)tr.ParagraphFormat.TextDirection != RTL)
                    MakeAdlam(tr, Settings.Font);
            }
            catch { }
        }
    }
}
