/*
 * Applies Adlam display settings to Excel through late-bound reflection calls on the application
 * object: the font, right-to-left sheet direction and reading order. It also rewrites cell values,
 * both for ribbon-style case and digit conversions and when cells are edited. ApplyMode records
 * each workbook's FullName in a shared set, which ApplyModeToNewWorkbooks uses to skip workbooks
 * already handled, and ForgetApplied empties that set. HookEvents must run before Excel can
 * deliver events to the sink, and UnhookEvents undoes it. Methods that write cells turn off
 * Excel's EnableEvents around the writes and then restore the previous value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;

namespace AdlamOffice
{
    // Excel: Adlam font, right-to-left sheets, case changes, and auto-conversion
    // of cells to Adlam digits.
    // Document access goes through late binding since this add-in's project has no
    // dependency on the Excel PIA.
    public class ExcelFeatures
    {
        /// <summary>
        /// The Excel Application COM object; every Excel call in this class is made through
        /// InvokeMember on it or on objects reached from it.
        /// </summary>
        readonly object app;
        ExcelEventSink sink;
        IConnectionPoint cp;
        /// <summary>
        /// Token returned by Advise; Unadvise needs it to detach the sink. A null cp means no
        /// connection is active.
        /// </summary>
        int cookie;

        // Excel's right-to-left reading order / sheet direction (xlRTL).
        const int xlRTL = -5004;
        /// <summary>
        /// Case-insensitive set of workbook FullNames that ApplyMode has reached. A name is added
        /// even if the style or sheet steps before it failed.
        /// </summary>
        readonly HashSet<string> applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ExcelFeatures(object application)
        {
            app = application;
        }

        // Connection points rather than a typed event sink, since there is no PIA.
        public void HookEvents()
        {
            // Looks up the connection point for the event interface whose GUID belongs to
            // ExcelAppEvents, then registers the sink. On any failure cp is cleared so
            // UnhookEvents does nothing.
            try
            {
                IConnectionPointContainer cpc = (IConnectionPointContainer)app;
                Guid iid = typeof(ExcelAppEvents).GUID;
                cpc.FindConnectionPoint(ref iid, out cp);
                sink = new ExcelEventSink(this);
                cp.Advise(sink, out cookie);
            }
            catch (Exception ex)
            {
                Log.Error("HookEvents", ex);
                cp = null;
            }
        }

        public void UnhookEvents()
        {
            // Unadvise errors are swallowed, and cp is cleared either way, so a second call is a
            // no-op.
            try { if (cp != null) cp.Unadvise(cookie); } catch { }
            cp = null;
        }

        /// <summary>
        /// Each step has its own try block, so a failure in one leaves the others to run. For
        /// example, a sheet that rejects DisplayRightToLeft does not stop the default direction
        /// from being set.
        /// </summary>
        public void ApplyMode(object wb)
        {
            if (wb == null) return;
            // The font name is read once and used for the Normal style.
            string font = Settings.Font;
            try
            {
                // Reaches Styles.Item("Normal").Font and sets its Name, so every cell using the
                // Normal style shows the configured font.
                object styles = wb.GetType().InvokeMember("Styles", System.Reflection.BindingFlags.GetProperty,
                    null, wb, null);
                object normal = styles.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod,
                    null, styles, new object[] { "Normal" });
                object normalFont = normal.GetType().InvokeMember("Font", System.Reflection.BindingFlags.GetProperty,
                    null, normal, null);
                normalFont.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty,
                    null, normalFont, new object[] { font });
                // Nested so that a rejected ReadingOrder does not undo the font change, which has
                // already been made.
                try
                {
                    normal.GetType().InvokeMember("ReadingOrder", System.Reflection.BindingFlags.SetProperty,
                        null, normal, new object[] { xlRTL });
                }
                catch { }
            }
            catch { }
            // Direction per sheet
            try
            {
                // Each worksheet is set inside its own try, so one failing sheet does not skip the
                // rest.
                foreach (object ws in (System.Collections.IEnumerable)wb.GetType().InvokeMember("Worksheets",
                    System.Reflection.BindingFlags.GetProperty, null, wb, null))
                {
                    try
                    {
                        ws.GetType().InvokeMember("DisplayRightToLeft", System.Reflection.BindingFlags.SetProperty,
                            null, ws, new object[] { true });
                    }
                    catch { }
                }
            }
            catch { }
            // Default direction of sheets created from now on
            try
            {
                // This is an application-level setting, so it affects sheets created afterwards in
                // any workbook, not just this one.
                app.GetType().InvokeMember("DefaultSheetDirection", System.Reflection.BindingFlags.SetProperty,
                    null, app, new object[] { xlRTL });
            }
            catch { }
            // Saving a workbook under a new path changes its FullName, so ApplyModeToNewWorkbooks
            // will no longer find it in the set and will apply it again.
            try { applied.Add((string)wb.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, wb, null)); }
            catch { }
        }

        /// <summary>
        /// Applies to every open workbook, including ones already in the applied set.
        /// </summary>
        public void ApplyModeToAllOpen()
        {
            try
            {
                foreach (object wb in (IEnumerable)app.GetType().InvokeMember("Workbooks",
                    System.Reflection.BindingFlags.GetProperty, null, app, null))
                    ApplyMode(wb);
            }
            catch { }
        }

        /// <summary>
        /// Reapplies only to workbooks whose FullName is not in the set. A single failing FullName
        /// read ends the whole loop through the outer catch.
        /// </summary>
        public void ApplyModeToNewWorkbooks()
        {
            try
            {
                foreach (object wb in (IEnumerable)app.GetType().InvokeMember("Workbooks",
                    System.Reflection.BindingFlags.GetProperty, null, app, null))
                {
                    string name = (string)wb.GetType().InvokeMember("FullName",
                        System.Reflection.BindingFlags.GetProperty, null, wb, null);
                    if (!applied.Contains(name))
                        ApplyMode(wb);
                }
            }
            catch { }
        }

        /// <summary>
        /// After this, the next ApplyModeToNewWorkbooks call treats every open workbook as new.
        /// </summary>
        public void ForgetApplied() { applied.Clear(); }

        /// <summary>
        /// Acts only on the active sheet; any error is swallowed.
        /// </summary>
        public void SetSheetDirection(bool rtl)
        {
            try
            {
                object sheet = app.GetType().InvokeMember("ActiveSheet",
                    System.Reflection.BindingFlags.GetProperty, null, app, null);
                sheet.GetType().InvokeMember("DisplayRightToLeft",
                    System.Reflection.BindingFlags.SetProperty, null, sheet, new object[] { rtl });
            }
            catch { }
        }

        /// <summary>
        /// Sets font, then reading order, then right-to-left on the active sheet, each
        /// independently. The first two act only on selected cells inside the used range.
        /// </summary>
        public void FixDisplay()
        {
            object sel = SelectedCells();
            // Intersect returns null when the selection lies wholly outside the used range, so
            // nothing is changed in that case.
            if (sel == null) return;
            try
            {
                object selFont = sel.GetType().InvokeMember("Font", System.Reflection.BindingFlags.GetProperty, null, sel, null);
                selFont.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, selFont, new object[] { Settings.Font });
            }
            catch { }
            try { sel.GetType().InvokeMember("ReadingOrder", System.Reflection.BindingFlags.SetProperty, null, sel, new object[] { xlRTL }); }
            catch { }
            try
            {
                object sheet = app.GetType().InvokeMember("ActiveSheet", System.Reflection.BindingFlags.GetProperty, null, app, null);
                sheet.GetType().InvokeMember("DisplayRightToLeft", System.Reflection.BindingFlags.SetProperty, null, sheet, new object[] { true });
            }
            catch { }
        }

        // The selection clipped to its sheet's used range; null when that fails.
        object SelectedCells()
        {
            try
            {
                object sel = app.GetType().InvokeMember("Selection", System.Reflection.BindingFlags.GetProperty, null, app, null);
                object ws = sel.GetType().InvokeMember("Worksheet", System.Reflection.BindingFlags.GetProperty, null, sel, null);
                object used = ws.GetType().InvokeMember("UsedRange", System.Reflection.BindingFlags.GetProperty, null, ws, null);
                // Clipping to UsedRange keeps a whole-column or whole-sheet selection from
                // touching millions of empty cells.
                return app.GetType().InvokeMember("Intersect", System.Reflection.BindingFlags.InvokeMethod, null, app, new[] { sel, used });
            }
            catch { return null; }
        }

        // Transforms every cell of a selection, skipping formulas (transforming their
        // text/number would destroy them).
        public void TransformSelection(Func<object, object> transform)
        {
            object sel = SelectedCells();
            if (sel == null) return;
            // The previous EnableEvents value is saved so it is restored as it was, not forced to
            // true. ScreenUpdating, by contrast, is always set back to true.
            bool prevEvents = (bool)app.GetType().InvokeMember("EnableEvents", System.Reflection.BindingFlags.GetProperty, null, app, null);
            app.GetType().InvokeMember("EnableEvents", System.Reflection.BindingFlags.SetProperty, null, app, new object[] { false });
            app.GetType().InvokeMember("ScreenUpdating", System.Reflection.BindingFlags.SetProperty, null, app, new object[] { false });
            try
            {
                // A multi-area selection such as A1:A3,C5 is handled one rectangular area at a
                // time.
                foreach (object area in (IEnumerable)sel.GetType().InvokeMember("Areas", System.Reflection.BindingFlags.GetProperty, null, sel, null))
                {
                    // For a multi-cell area, Formula and Value2 come back as 2-D arrays. For a
                    // single cell they are scalars, so the failed array cast marks that case.
                    object f = area.GetType().InvokeMember("Formula", System.Reflection.BindingFlags.GetProperty, null, area, null);
                    object v = area.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty, null, area, null);
                    object[,] fo = f as object[,];
                    object[,] va = v as object[,];
                    if (fo == null) // single cell
                    {
                        if (!IsFormula(f))
                        {
                            object nv = transform(v);
                            // The cell is written only when the transform returned a different
                            // value. Equals compares boxed values, not references.
                            if (!Equals(nv, v)) area.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.SetProperty, null, area, new[] { nv });
                        }
                        continue;
                    }
                    bool changed = false;
                    // Starting from a clone of the formula texts means the single block write puts
                    // every untouched cell back as it was. For example, with A1:B1 = "=1+1", 5,
                    // only B1's entry is replaced and A1 keeps its formula.
                    var outArr = (object[,])fo.Clone();
                    // The bounds come from the arrays, which Excel returns 1-based, so the loops
                    // do not assume index 0.
                    for (int r = fo.GetLowerBound(0); r <= fo.GetUpperBound(0); r++)
                        for (int c = fo.GetLowerBound(1); c <= fo.GetUpperBound(1); c++)
                        {
                            if (IsFormula(fo[r, c])) continue;
                            object nv = transform(va[r, c]);
                            if (!Equals(nv, va[r, c])) { outArr[r, c] = nv; changed = true; }   // others keep their formula text
                        }
                    // Nothing is written when no cell in the area changed.
                    if (changed) area.GetType().InvokeMember("Formula", System.Reflection.BindingFlags.SetProperty, null, area, new[] { outArr });
                }
            }
            finally
            {
                app.GetType().InvokeMember("ScreenUpdating", System.Reflection.BindingFlags.SetProperty, null, app, new object[] { true });
                app.GetType().InvokeMember("EnableEvents", System.Reflection.BindingFlags.SetProperty, null, app, new object[] { prevEvents });
            }
        }

        static bool IsFormula(object f)
        {
            string s = f as string;
            // Only strings that begin with "=" count as formulas; numbers, booleans and nulls
            // never do.
            return s != null && s.StartsWith("=");
        }

        // Uppercase/lowercase/title-case a cell value for the Excel ribbon commands.
        public static object CaseTransform(object v, string mode)
        {
            // Non-string values and unknown modes return the input unchanged.
            string s = v as string;
            if (s == null) return v;
            switch (mode)
            {
                case "upper": return AdlamText.Upper(s);
                case "lower": return AdlamText.Lower(s);
                // The text is lowercased first, so "ABC DEF" comes out with only each word's first
                // letter capitalized.
                case "capWords": return AdlamText.CapitalizeWords(AdlamText.Lower(s));
                case "sentence": return AdlamText.SentenceCase(s);
            }
            return v;
        }

        // Number to Adlam, text to Adlam digits.
        public static object ToAdlam(object v)
        {
            // A number becomes a string, using the same -1 decimals argument that OnSheetChange
            // passes for General format. The cell therefore holds text afterwards.
            if (v is double) return AdlamText.FormatNumber((double)v, -1);
            string s = v as string;
            return s == null ? v : AdlamText.LatinDigitsToAdlam(s);
        }

        // Adlam text with digits to a number so the cell sums again; plain text converts its digits.
        public static object ToLatin(object v)
        {
            string s = v as string;
            if (s == null) return v;
            double d;
            // A double is returned only when the text has at least one Adlam digit and parses as a
            // number. Otherwise only the digits are swapped, and text with no Adlam digits goes
            // through the same replacement.
            if (AdlamText.CountAdlamDigits(s) > 0 && AdlamText.TryParseNumber(s, out d))
                return d;
            return AdlamText.AdlamDigitsToLatin(s);
        }

        // On cell entry: fixes Adlam names (and sentence capitals) in text, and
        // optionally turns numbers into Adlam digits.
        internal void OnSheetChange(object target)
        {
            // Does nothing unless Excel mode is on. The two option flags are read once per event.
            if (!Settings.ExcelMode) return;
            bool convertNumbers = Settings.ExcelConvertOnEntry;
            bool autoCapital = Settings.AutoCapital;
            try
            {
                object cells = target.GetType().InvokeMember("Cells", System.Reflection.BindingFlags.GetProperty, null, target, null);
                // Large edits such as a 100x30 paste (3000 cells) are left untouched. CountLarge
                // is tried first; if it fails, Count is used, and if both fail the method returns.
                if (Convert.ToDouble(cells.GetType().InvokeMember("CountLarge", System.Reflection.BindingFlags.GetProperty, null, cells, null)) > 2000) return;
            }
            catch
            {
                try
                {
                    object cells = target.GetType().InvokeMember("Cells", System.Reflection.BindingFlags.GetProperty, null, target, null);
                    if ((int)cells.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, cells, null) > 2000) return;
                }
                catch { return; }
            }
            // Events are turned off so the writes below do not raise Excel change events while
            // this method runs.
            bool prevEvents = (bool)app.GetType().InvokeMember("EnableEvents",
                System.Reflection.BindingFlags.GetProperty, null, app, null);
            app.GetType().InvokeMember("EnableEvents", System.Reflection.BindingFlags.SetProperty, null, app,
                new object[] { false });
            try
            {
                foreach (object cell in (IEnumerable)target.GetType().InvokeMember("Cells",
                    System.Reflection.BindingFlags.GetProperty, null, target, null))
                {
                    // Formula cells are never rewritten.
                    if ((bool)cell.GetType().InvokeMember("HasFormula", System.Reflection.BindingFlags.GetProperty, null, cell, null))
                        continue;
                    object v = cell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty,
                        null, cell, null);
                    string s = v as string;
                    // Text cells get name fixes, plus sentence capitals when enabled and the text
                    // contains Adlam. They are written only if something changed and never reach
                    // the number conversion.
                    if (s != null)
                    {
                        string fixedName = AdlamText.FixAdlamNames(s);
                        if (autoCapital && AdlamText.ContainsAdlam(fixedName))
                            fixedName = AdlamText.CapitalizeSentenceStarts(fixedName);
                        if (fixedName != s)
                            cell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.SetProperty, null, cell,
                                new object[] { fixedName });
                        continue;
                    }
                    // Only doubles are converted; empty cells (null) and booleans are skipped.
                    if (!convertNumbers || !(v is double))
                        continue;
                    // If NumberFormat cannot be read as a string, fmt stays empty, which is
                    // treated like General.
                    string fmt = "";
                    try
                    {
                        fmt = ((string)cell.GetType().InvokeMember("NumberFormat",
                            System.Reflection.BindingFlags.GetProperty, null, cell, null)).ToLowerInvariant();
                    }
                    catch { }
                    if (LooksLikeDateOrTime(fmt))
                        continue;
                    int decimals = -1; // general format: shortest round-trip
                    bool percent = fmt.Contains("%");
                    // The decimals count is the run of '0' characters right after the first dot.
                    // "0.00%" gives 2, "#,##0" gives -1 (no dot), and "0.#" gives 0.
                    int dot = fmt.IndexOf('.');
                    if (dot >= 0)
                    {
                        decimals = 0;
                        for (int k = dot + 1; k < fmt.Length && fmt[k] == '0'; k++)
                            decimals++;
                    }
                    // With a percent format the value is scaled: 0.125 under "0.00%" is formatted
                    // as 12.5 with 2 decimals and "%" appended. The cell then holds text, not a
                    // number.
                    cell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.SetProperty, null, cell,
                        new object[] { AdlamText.FormatNumber(percent ? (double)v * 100 : (double)v, decimals) + (percent ? "%" : "") });
                }
            }
            catch (Exception ex)
            {
                Log.Error("OnSheetChange", ex);
            }
            finally
            {
                app.GetType().InvokeMember("EnableEvents", System.Reflection.BindingFlags.SetProperty, null, app,
                    new object[] { prevEvents });
            }
        }

        // Letters d/m/y (date formats) or h/m/s (time) outside quoted literals and
        // bracketed tokens ([Red]). A number format like ## "hours" still converts.
        static bool LooksLikeDateOrTime(string fmt)
        {
            // General, text ("@") and empty formats are never dates.
            if (fmt == "general" || fmt == "@" || fmt.Length == 0) return false;
            // Removes quoted literals and bracketed tokens. For example, 0.00 "ms" becomes "0.00 "
            // (no date letters), while [h]:mm becomes ":mm", which still contains 'm'. The input
            // is already lowercase from the caller.
            string cleaned = Regex.Replace(fmt, "\"[^\"]*\"|\\[[^\\]]*\\]", "");
            return cleaned.IndexOfAny(new[] { 'd', 'm', 'y', 'h', 's' }) >= 0;
        }
    }
}
