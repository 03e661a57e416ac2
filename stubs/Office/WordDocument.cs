// Stand-in for Microsoft Word's object model, held in memory: the members that the ADLaM add-in
// calls, under Word's names, doing to one in-memory document what Word does to a real one in
// the plainest way. Not Word: no layout, one page, no undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OfficeStandIn.Word
{
    // The formatting that a character carries; a paragraph's direction sits on its mark.
    public class CharFormat
    {
        public string Name = "Calibri", NameAscii = "Calibri", NameOther = "Calibri", NameBi = "Arial";
        public int ReadingOrder = 1;   // wdReadingOrderLtr; 0 is right-to-left
        public bool RtlRun;

        public CharFormat Copy() { return (CharFormat)MemberwiseClone(); }
    }

    public class Application : IHostApplication
    {
        public Application() { Documents = new Documents(this); }

        public string Name { get { return "Microsoft Word"; } }
        public Documents Documents { get; private set; }
        public Document ActiveDocument
        {
            get
            {
                if (Documents.Count == 0) throw new InvalidOperationException("This command is not available because no document is open.");
                return Documents.Active;
            }
        }
        public Selection Selection { get { return ActiveDocument.Selection; } }
        public bool ScreenUpdating { get; set; } = true;
        public UndoRecord UndoRecord { get; } = new UndoRecord();

        // The host's side: Word's document window, typing at the selection, and printing.
        public string WindowClass { get { return "_WwG"; } }
        public void TypeKey(string text) { Selection.TypeText(text); }

        // One paragraph a line; the new document becomes the active one.
        public void Open(string fullName, string[] lines)
        {
            Documents.Add(new Document(fullName, string.Join("\r", lines) + "\r"));
        }

        public void Select(string spec)
        {
            int s, e;
            Selecting.Resolve(ActiveDocument.text.ToString(), spec, out s, out e);
            Selection.SetRange(s, e);
        }

        public string Print()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Document doc in Documents) doc.Print(sb);
            return sb.ToString();
        }
    }

    public class UndoRecord
    {
        public string Current { get; private set; }
        public void StartCustomRecord(string Name) { Current = Name; }
        public void EndCustomRecord() { Current = null; }
    }

    public class Documents : IEnumerable
    {
        private readonly List<Document> list = new List<Document>();
        private readonly Application app;

        internal Documents(Application app) { this.app = app; }
        internal Document Active { get { return list[list.Count - 1]; } }
        internal void Add(Document doc) { list.Add(doc); }

        public int Count { get { return list.Count; } }
        public Document Item(int Index) { return list[Index - 1]; }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public class Document
    {
        internal readonly StringBuilder text;
        internal readonly List<CharFormat> formats = new List<CharFormat>();
        private readonly List<WeakReference> live = new List<WeakReference>();

        public Document(string fullName, string content)
        {
            FullName = fullName;
            Name = System.IO.Path.GetFileName(fullName);
            text = new StringBuilder(content);
            for (int i = 0; i < content.Length; i++) formats.Add(Styles.Normal.Format.Copy());
            Selection = new Selection(this);
        }

        public string FullName { get; private set; }
        public string Name { get; private set; }
        public Selection Selection { get; private set; }
        public Styles Styles { get; } = new Styles();
        public List<Section> Sections { get; } = new List<Section> { new Section() };
        public List<Table> Tables { get; } = new List<Table>();

        public Range Content { get { return new Range(this, 0, text.Length); } }
        public Range Range(int Start, int End) { return new Range(this, Start, End); }
        public Paragraphs Paragraphs { get { return Content.Paragraphs; } }

        internal void Track(Range r)
        {
            if (live.Count > 256) live.RemoveAll(w => !w.IsAlive);
            live.Add(new WeakReference(r));
        }

        // Replaces [s, e) with t. Live ranges move with edits before them and grow with text
        // inserted into them; a range ending where text is inserted does not take it in.
        internal void Replace(int s, int e, string t)
        {
            CharFormat like = formats.Count == 0 ? Styles.Normal.Format : formats[Math.Max(0, Math.Min(s == e ? s - 1 : s, formats.Count - 1))];
            int mark = text.ToString().IndexOf('\r', e);
            int order = mark >= 0 ? formats[mark].ReadingOrder : like.ReadingOrder;
            text.Remove(s, e - s).Insert(s, t);
            formats.RemoveRange(s, e - s);
            formats.InsertRange(s, t.Select(c => { CharFormat f = like.Copy(); if (c == '\r') f.ReadingOrder = order; return f; }));
            int delta = t.Length - (e - s);
            foreach (WeakReference w in live)
            {
                Range r = w.Target as Range;
                if (r == null) continue;
                int start = r.start <= s ? r.start : (r.start >= e ? r.start + delta : s);
                int end = r.end <= s ? r.end : (r.end >= e ? r.end + delta : s + t.Length);
                r.start = start;
                r.end = Math.Max(start, end);
            }
        }

        // The paragraph around a position: its start and its end past the mark.
        internal void ParagraphAt(int pos, out int start, out int end)
        {
            string s = text.ToString();
            pos = Math.Max(0, Math.Min(pos, s.Length - 1));
            start = pos == 0 ? 0 : s.LastIndexOf('\r', pos - 1) + 1;
            int mark = s.IndexOf('\r', pos);
            end = mark < 0 ? s.Length : mark + 1;
        }

        internal void Print(StringBuilder sb)
        {
            sb.Append("== ").Append(Name).Append(": Normal ").Append(Styles.Normal.Describe())
              .Append(", sections ").Append(string.Join(" ", Sections.Select(x => x.PageSetup.SectionDirection == 0 ? "rtl" : "ltr")))
              .Append(", tables ").Append(string.Join(" ", Tables.Select(x => x.TableDirection == 0 ? "rtl" : "ltr")))
              .Append('\n');
            foreach (Paragraph p in Paragraphs)
            {
                Range r = p.Range;
                sb.Append(formats[r.End - 1].ReadingOrder == 0 ? "rtl | " : "ltr | ");
                string font = null;
                for (int i = r.Start; i < r.End - 1; i++)
                {
                    string f = Describe(formats[i]);
                    if (f != font) sb.Append('{').Append(f).Append('}');
                    font = f;
                    sb.Append(Visible(text[i]));
                }
                sb.Append('\n');
            }
        }

        internal static string Describe(CharFormat f)
        {
            return f.Name == f.NameBi && f.Name == f.NameAscii && f.Name == f.NameOther ? f.Name
                : f.Name + "/bi " + f.NameBi;
        }

        internal static string Visible(char c)
        {
            switch (c)
            {
                case '\u200F': return "<RLM>";
                case '\u202E': return "<RLO>";
                case '\u202C': return "<PDF>";
                case '\u2003': return "<EM>";
                case '\t': return "<TAB>";
                default: return c.ToString();
            }
        }
    }

    public class Style
    {
        internal readonly CharFormat Format = new CharFormat();
        public Style(string name) { NameLocal = name; }
        public string NameLocal { get; private set; }
        public Font Font { get { return new Font(new[] { Format }); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(new[] { Format }); } }
        internal string Describe() { return Document.Describe(Format) + (Format.ReadingOrder == 0 ? " rtl" : " ltr"); }
    }

    public class Styles
    {
        internal readonly Style Normal = new Style("Normal");
        // -1 is wdStyleNormal.
        public Style Item(object Index)
        {
            if (Equals(Index, -1) || Equals(Index, "Normal")) return Normal;
            throw new ArgumentException("The requested member of the collection does not exist.");
        }
    }

    public class Section
    {
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class PageSetup
    {
        public int SectionDirection { get; set; } = 1;   // wdSectionDirectionLtr; 0 is right-to-left
    }

    public class Table
    {
        public int TableDirection { get; set; } = 1;     // wdTableDirectionLtr; 0 is right-to-left
    }
}
