// Stand-in for Microsoft Excel's object model, held in memory: the members that the ADLaM add-in
// reaches through InvokeMember, under Excel's names, doing to in-memory workbooks what Excel does
// to real ones in the plainest way. A cell written while EnableEvents is on raises SheetChange on
// each sink advised through the application's connection point, as Excel does. Formulas know
// + - * /, cell references and SUM. Not Excel: one sheet a workbook, no recalculation chain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace OfficeStandIn.Excel
{
    public class Application : IHostApplication, IConnectionPointContainer
    {
        internal const int xlRTL = -5004, xlLTR = -5003, xlContext = -5002;
        internal static readonly Guid AppEvents = new Guid("00024413-0000-0000-C000-000000000046");
        private readonly AppEventsPoint events;
        private readonly List<Workbook> workbooks = new List<Workbook>();
        private string typing = string.Empty;

        public Application() { events = new AppEventsPoint(this); }

        public string Name { get { return "Microsoft Excel"; } }
        public IEnumerable Workbooks { get { return workbooks.ToList(); } }
        public Worksheet ActiveSheet { get { return workbooks[workbooks.Count - 1].Sheet; } }
        public Range Selection { get { return ActiveSheet.selection; } }
        public bool EnableEvents { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public int DefaultSheetDirection { get; set; } = xlLTR;

        // The cells two ranges of one sheet share, or null.
        public Range Intersect(Range Arg1, Range Arg2)
        {
            // Excel raises an error when the two ranges lie on different sheets; this stub returns
            // null instead, and takes only two ranges where Excel takes up to thirty.
            if (Arg1 == null || Arg2 == null || Arg1.sheet != Arg2.sheet) return null;
            int r1 = Math.Max(Arg1.r1, Arg2.r1), c1 = Math.Max(Arg1.c1, Arg2.c1);
            int r2 = Math.Min(Arg1.r2, Arg2.r2), c2 = Math.Min(Arg1.c2, Arg2.c2);
            return r1 > r2 || c1 > c2 ? null : new Range(Arg1.sheet, r1, c1, r2, c2);
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != AppEvents) throw new COMException("No such connection point", unchecked((int)0x80040200));
            ppCP = events;
        }

        /// <summary>
        /// This stub throws where Excel enumerates its connection points; only FindConnectionPoint
        /// with the application-events interface works.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }

        internal void Changed(Range target)
        {
            if (EnableEvents) events.SheetChange(target.sheet, target);
        }

        // The host's side: Excel's cell window; keys go into the active cell, Enter enters
        // the text there and moves down, Tab moves right.
        public string WindowClass { get { return "EXCEL7"; } }

        public void TypeKey(string text)
        {
            if (text != "\r" && text != "\t") { typing += text; return; }
            Range cell = new Range(ActiveSheet, Selection.r1, Selection.c1, Selection.r1, Selection.c1);
            cell.Enter(typing);
            typing = string.Empty;
            Changed(cell);
            ActiveSheet.selection = text == "\r" ? cell.Offset(1, 0) : cell.Offset(0, 1);
        }

        // One row a line, cells split by tabs: a number is a number, "=..." a formula, and
        // "{FORMAT}" at a cell's end its number format.
        public void Open(string fullName, string[] lines)
        {
            Workbook book = new Workbook(this, fullName);
            for (int r = 0; r < lines.Length; r++)
            {
                string[] cells = lines[r].Split('\t');
                for (int c = 0; c < cells.Length; c++)
                {
                    string v = cells[c];
                    int brace = v.LastIndexOf('{');
                    Cell cell = book.Sheet.At(r + 1, c + 1);
                    if (brace >= 0 && v.EndsWith("}")) { cell.NumberFormat = v.Substring(brace + 1, v.Length - brace - 2); v = v.Substring(0, brace); }
                    new Range(book.Sheet, r + 1, c + 1, r + 1, c + 1).Enter(v);
                }
            }
            workbooks.Add(book);
        }

        // A1 or A1:B3 on the active sheet.
        public void Select(string spec)
        {
            ActiveSheet.selection = ActiveSheet.Range(spec);
        }

        public string Print()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Workbook b in workbooks) b.Print(sb);
            sb.Append("== new sheets ").Append(DefaultSheetDirection == xlRTL ? "rtl" : "ltr").Append('\n');
            return sb.ToString();
        }
    }

    // The application's events: sinks are called through the interface with Excel's
    // application-events id, at SheetChange's dispatch id.
    internal class AppEventsPoint : IConnectionPoint
    {
        private readonly Application app;
        private readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
        private int next = 1;

        internal AppEventsPoint(Application app) { this.app = app; }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            // Advise here takes any object and always hands back a cookie, where Excel refuses a
            // sink that does not implement its events interface; here such a sink fails only on
            // the next change.
            pdwCookie = next++;
            sinks[pdwCookie] = pUnkSink;
        }

        public void Unadvise(int dwCookie) { sinks.Remove(dwCookie); }
        public void GetConnectionInterface(out Guid pIID) { pIID = Application.AppEvents; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = app; }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }

        internal void SheetChange(Worksheet sheet, Range target)
        {
            foreach (object sink in sinks.Values.ToList())
            {
                Type events = sink.GetType().GetInterfaces().First(i => i.GUID == Application.AppEvents);
                MethodInfo m = events.GetMethods().First(x => x.GetCustomAttributes(typeof(DispIdAttribute), false)
                    .Cast<DispIdAttribute>().Any(d => d.Value == 0x61C));
                // Excel delivers the event through the sink's IDispatch; this stub calls the
                // managed method directly by reflection.
                m.Invoke(sink, new object[] { sheet, target });
            }
        }
    }

    public class Workbook
    {
        internal readonly Worksheet Sheet;

        internal Workbook(Application app, string fullName)
        {
            FullName = fullName;
            Name = System.IO.Path.GetFileName(fullName);
            Sheet = new Worksheet(app, this, "Sheet1") { DisplayRightToLeft = app.DefaultSheetDirection == Application.xlRTL };
        }

        public string FullName { get; private set; }
        public string Name { get; private set; }
        public Styles Styles { get; } = new Styles();
        public IEnumerable Worksheets { get { return new[] { Sheet }; } }

        internal void Print(StringBuilder sb)
        {
            Style normal = Styles.Item("Normal");
            sb.Append("== ").Append(Name).Append(": Normal ").Append(normal.Font.Name).Append(normal.ReadingOrder == Application.xlRTL ? " rtl" : "")
              .Append(", ").Append(Sheet.Name).Append(Sheet.DisplayRightToLeft ? " rtl" : " ltr").Append('\n');
            Sheet.Print(sb, normal.Font.Name);
        }
    }

    public class Styles
    {
        private readonly Style normal = new Style();
        public Style Item(object Index)
        {
            // Excel has built-in styles besides Normal, such as Comma, Currency and Percent; this
            // stub knows Normal alone and throws for any other name.
            if (!Equals(Index, "Normal")) throw new ArgumentException("No style " + Index);
            return normal;
        }
    }

    public class Style
    {
        public Font Font { get; } = new Font(new List<Cell> { new Cell { FontName = "Calibri" } });
        public int ReadingOrder { get; set; } = Application.xlContext;
    }

    public class Cell
    {
        internal object Value;          // a double, a string, null, or the int error code of #N/A
        internal string Formula;        // "=..." or null
        public string NumberFormat = "General";
        internal string FontName;       // null: the Normal style's
        internal int ReadingOrder = Application.xlContext;
    }

    public class Worksheet
    {
        internal readonly Application app;
        internal readonly Workbook book;
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal Range selection;

        internal Worksheet(Application app, Workbook book, string name)
        {
            this.app = app;
            this.book = book;
            Name = name;
            selection = new Range(this, 1, 1, 1, 1);
        }

        public string Name { get; private set; }
        public bool DisplayRightToLeft { get; set; }

        // From the first used cell to the last.
        public Range UsedRange
        {
            get
            {
                List<long> used = cells.Where(c => c.Value.Value != null || c.Value.Formula != null).Select(c => c.Key).ToList();
                if (used.Count == 0) return new Range(this, 1, 1, 1, 1);
                // Excel's used range also takes in cells that only carry formatting; here only a
                // value or a formula counts.
                return new Range(this, (int)(used.Min() >> 16), used.Min(k => (int)(k & 0xFFFF)), (int)(used.Max() >> 16), used.Max(k => (int)(k & 0xFFFF)));
            }
        }

        internal Cell At(int row, int col)
        {
            long key = ((long)row << 16) | (uint)col;
            Cell c;
            if (!cells.TryGetValue(key, out c)) cells[key] = c = new Cell();
            return c;
        }

        // A1 or A1:B3.
        internal Range Range(string address)
        {
            int[] a = Address(address.Split(':')[0]), b = Address(address.Split(':').Last());
            return new Range(this, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1]));
        }

        private static int[] Address(string a)
        {
            a = a.Replace("$", string.Empty).ToUpperInvariant();
            int i = 0, col = 0;
            while (i < a.Length && char.IsLetter(a[i])) col = col * 26 + (a[i++] - 'A' + 1);
            return new[] { int.Parse(a.Substring(i), CultureInfo.InvariantCulture), col };
        }

        internal object ValueOf(Cell c)
        {
            if (c.Formula == null) return c.Value;
            return Arithmetic.Evaluate(c.Formula.Substring(1), name => Range(name).Cells.Cast<Range>()
                .Select(x => x.Value2).OfType<double>().ToList());
        }

        internal void Print(StringBuilder sb, string normalFont)
        {
            Range used = UsedRange;
            for (int r = used.r1; r <= used.r2; r++)
            {
                sb.Append(r).Append(':');
                for (int c = used.c1; c <= used.c2; c++)
                {
                    Cell cell = At(r, c);
                    object v = ValueOf(cell);
                    sb.Append(c > used.c1 ? " | " : " ");
                    if (cell.FontName != null && cell.FontName != normalFont) sb.Append('{').Append(cell.FontName).Append('}');
                    if (cell.Formula != null) sb.Append(cell.Formula).Append(" -> ");
                    sb.Append(v is double ? ((double)v).ToString(CultureInfo.InvariantCulture) : v is int ? Excel.Range.NotAvailable : v as string);
                    if (cell.ReadingOrder == Application.xlRTL) sb.Append(" <rtl>");
                }
                sb.Append('\n');
            }
        }
    }

    // A rectangle of cells, rows and columns from 1.
    public class Range : IEnumerable
    {
        internal const string NotAvailable = "#N/A";
        internal const int NotAvailableCode = unchecked((int)0x800A07FA);   // as Value2 gives the error
        internal readonly Worksheet sheet;
        internal readonly int r1, c1, r2, c2;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            this.sheet = sheet;
            this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        private bool Single { get { return r1 == r2 && c1 == c2; } }
        private IEnumerable<Cell> All() { return CellRanges().Select(x => sheet.At(x.r1, x.c1)); }
        private IEnumerable<Range> CellRanges()
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    yield return new Range(sheet, r, c, r, c);
        }

        internal Range Offset(int rows, int cols) { return new Range(sheet, r1 + rows, c1 + cols, r1 + rows, c1 + cols); }

        public Worksheet Worksheet { get { return sheet; } }
        public IEnumerable Areas { get { return new[] { this }; } }
        public Range Cells { get { return this; } }
        public int Count { get { return (r2 - r1 + 1) * (c2 - c1 + 1); } }
        public long CountLarge { get { return Count; } }
        public IEnumerator GetEnumerator() { return CellRanges().GetEnumerator(); }

        // One value for one cell, a 1-based array for more.
        public object Value2
        {
            get { return Single ? sheet.ValueOf(sheet.At(r1, c1)) : Grid(c => sheet.ValueOf(c)); }
            set { Write(value); }
        }

        // A constant reads as its text, a formula as "=...".
        public object Formula
        {
            get { return Single ? FormulaOf(sheet.At(r1, c1)) : Grid(FormulaOf); }
            set { Write(value); }
        }

        /// <summary>
        /// Excel gives null when only some cells hold formulas; this stub gives false.
        /// </summary>
        public bool HasFormula { get { return All().All(c => c.Formula != null); } }

        public string NumberFormat
        {
            // Excel gives null when the cells' formats differ; this stub always reads the top-left
            // cell.
            get { return sheet.At(r1, c1).NumberFormat; }
            set { foreach (Cell c in All()) c.NumberFormat = value; }
        }

        public Font Font { get { return new Font(All().ToList(), sheet.book.Styles.Item("Normal").Font.Name); } }

        public int ReadingOrder
        {
            // Excel gives null for mixed reading orders; this stub reads the top-left cell.
            get { return sheet.At(r1, c1).ReadingOrder; }
            set { foreach (Cell c in All()) c.ReadingOrder = value; }
        }

        private static object FormulaOf(Cell c)
        {
            return c.Formula ?? (c.Value is double ? ((double)c.Value).ToString(CultureInfo.InvariantCulture) : c.Value is int ? NotAvailable : c.Value as string ?? string.Empty);
        }

        private object[,] Grid(Func<Cell, object> read)
        {
            object[,] a = (object[,])Array.CreateInstance(typeof(object), new[] { r2 - r1 + 1, c2 - c1 + 1 }, new[] { 1, 1 });
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    a[r - r1 + 1, c - c1 + 1] = read(sheet.At(r, c));
            return a;
        }

        // A write of one value, or of an array to as many cells; then Change, when events are on.
        private void Write(object value)
        {
            object[,] grid = value as object[,];
            foreach (Range cell in CellRanges())
                cell.Enter(grid == null ? value : grid[grid.GetLowerBound(0) + cell.r1 - r1, grid.GetLowerBound(1) + cell.c1 - c1]);
            sheet.app.Changed(this);
        }

        // As a person enters it: "=..." a formula, a number a number, #N/A the error, other text text.
        internal void Enter(object value)
        {
            Cell cell = sheet.At(r1, c1);
            string s = value as string;
            double d;
            cell.Formula = s != null && s.StartsWith("=") ? s : null;
            // Excel parses entries in the user's locale and also reads dates and percentages; this
            // stub parses numbers in the invariant culture only, so "5%" stays text.
            cell.Value = cell.Formula != null || s == string.Empty ? null
                : s == NotAvailable ? NotAvailableCode
                : s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d
                : value is int ? (double)(int)value : value;
        }
    }

    // Reads a name when all the cells agree, null when they differ.
    public class Font
    {
        private readonly IList<Cell> cells;
        private readonly string normal;

        internal Font(IList<Cell> cells, string normal = null)
        {
            this.cells = cells;
            this.normal = normal;
        }

        public string Name
        {
            get { return Formats.Agreed(cells, c => c.FontName ?? normal, null); }
            set { foreach (Cell c in cells) c.FontName = value; }
        }
    }
}
