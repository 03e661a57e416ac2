/*
 * Runs MakeAdlam with the Settings font over what TextRanges yields for a presentation, then
 * records its FullName in applied; it can do this for each open presentation, and ForgetApplied
 * clears that record and lastShape.
 */
namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        // Applies the mode to every shape of a presentation.
        public void ApplyMode(dynamic pres)
        {
            if (pres == null) return;
            string font = Settings.Font;
            foreach (dynamic shape in TextRanges(pres))
                MakeAdlam(shape, font);

            // A failed FullName read or Add is ignored, so the shape changes still stand.
            try { applied.Add((string)pres.FullName); } catch { }
        }

        public void ApplyModeToAllOpen()
        {
            try
            {
                // The catch is outside the loop, so one exception skips the remaining
                // presentations.
                foreach (dynamic pres in app.Presentations)
                    ApplyMode(pres);
            }
            catch { }
        }

        public void ForgetApplied()
        {
            applied.Clear();
            lastShape = string.Empty;
        }
    }
}
