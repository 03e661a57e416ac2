// Stand-in for Microsoft Word's object model, held in memory: the members that the ADLaM add-in
// calls, under Word's names, doing to in-memory documents what Word does to real ones in the
// plainest way. Not Word: no layout, every document is one page, no undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OfficeStandIn.Word
{
    // The formatting that a character carries; a paragraph's own sits on its mark.
    public class CharFormat
    {
        /// <summary>
        /// Holds each story's text as one buffer with a CharFormat per character, and a paragraph's
        /// properties live on the format of its mark. Replace edits text and formats together and
        /// moves the live ranges registered with the story. Application opens documents from lines
        /// of text through the Normal template and selects by a spec. Print dumps every document,
        /// its headers and footers and the template's state as text. A document from OpenAsDocument
        /// writes its Normal style and first section direction back to the template on Save.
        /// </summary>
        public string Name = "Calibri", NameAscii = "Calibri", NameOther = "Calibri", NameBi = "Arial";
        public bool RtlRun;
        public int ReadingOrder = 1;   // wdReadingOrderLtr; 0 is right-to-left
        public string Style = "Normal";
        public int Indent;
        public ListTemplate List;
        public int ListLevel;

        public CharFormat Copy() { return (CharFormat)MemberwiseClone(); }
    }

    public class Application : IHostApplication
    {
        public Application() { Documents = new Documents(); }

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
        /// <summary>
        /// Only stored in this stub, where it changes nothing, unlike Word, where false stops the
        /// screen from redrawing.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public UndoRecord UndoRecord { get; } = new UndoRecord();
        public Template NormalTemplate { get; } = new Template();

        // The host's side: Word's document window, typing at the selection, and printing.
        public string WindowClass { get { return "_WwG"; } }
        public void TypeKey(string text) { Selection.TypeText(text); }

        // One paragraph a line, "#1 " to "#3 " at its start marking a heading; the new document,
        // made from the Normal template, becomes the active one.
        public void Open(string fullName, string[] lines)
        {
            Func<string, bool> heading = l => l.Length > 2 && l[0] == '#' && l[1] >= '1' && l[1] <= '3' && l[2] == ' ';
            Document doc = NormalTemplate.New(fullName, string.Concat(lines.Select(l => (heading(l) ? l.Substring(3) : l) + "\r")));
            int mark = -1;
            foreach (string l in lines)
            {
                mark = doc.text.ToString().IndexOf('\r', mark + 1);
                if (heading(l)) doc.formats[mark].Style = "Heading " + l[1];
            }
            Documents.Add(doc);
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
            sb.Append("== Normal template: ").Append(NormalTemplate.Describe()).Append('\n');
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

        internal Document Active { get { return list[list.Count - 1]; } }
        internal void Add(Document doc) { list.Add(doc); }

        public int Count { get { return list.Count; } }
        public Document Item(int Index) { return list[Index - 1]; }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    // One run of text: a document's body, a header or a footer. Its text lives in one string,
    // each character with its format; ranges on it are live.
    public class Story
    {
        internal readonly StringBuilder text;
        internal readonly List<CharFormat> formats = new List<CharFormat>();
        internal readonly List<Field> fields = new List<Field>();
        internal readonly Spans live = new Spans();
        internal readonly Document owner;

        internal Story(Document owner, string content, CharFormat format)
        {
            this.owner = owner ?? (Document)this;
            text = new StringBuilder(content);
            for (int i = 0; i < content.Length; i++) formats.Add(format.Copy());
        }

        public Range Content { get { return new Range(this, 0, text.Length); } }
        public Range Range(int Start, int End) { return new Range(this, Start, End); }
        public Paragraphs Paragraphs { get { return Content.Paragraphs; } }
        public Fields Fields { get { return Content.Fields; } }

        // Replaces [s, e) with t, in the format given or the one of the text it joins; live
        // ranges follow (Spans).
        internal void Replace(int s, int e, string t, CharFormat format = null)
        {
            if (e == text.Length && e > s && !t.EndsWith("\r")) e--;   // the last paragraph mark stays
            CharFormat like = format ?? (formats.Count == 0 ? owner.Styles.Normal.Format : formats[Math.Max(0, Math.Min(s == e ? s - 1 : s, formats.Count - 1))]);
            int mark = text.ToString().IndexOf('\r', e);
            CharFormat para = mark >= 0 ? formats[mark] : like;
            text.Remove(s, e - s).Insert(s, t);
            formats.RemoveRange(s, e - s);
            formats.InsertRange(s, t.Select(c =>
            {
                CharFormat f = like.Copy();
                if (c == '\r') { f = para.Copy(); f.Name = like.Name; f.NameAscii = like.NameAscii; f.NameOther = like.NameOther; f.NameBi = like.NameBi; }
                return f;
            }));
            live.Replaced(s, e, t.Length);
        }

        // Fields whose results stand in deleted text go with it, nested ones too.
        internal void RemoveFields(int s, int e)
        {
            fields.RemoveAll(f =>
            {
                while (f.parent != null) f = f.parent;
                return f.resultRange.start >= s && f.resultRange.end <= e && f.resultRange.start < e;
            });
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

        internal void Print(StringBuilder sb, string indent)
        {
            foreach (Paragraph p in Paragraphs)
            {
                Range r = p.Range;
                CharFormat mark = formats[r.End - 1];
                sb.Append(indent).Append(mark.ReadingOrder == 0 ? "rtl" : "ltr").Append(mark.Indent > 0 ? " +" + mark.Indent : "")
                  .Append(mark.Style != "Normal" ? " " + mark.Style : "").Append(" | ");
                if (mark.List != null) sb.Append('[').Append(r.ListFormat.ListString).Append("] ");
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

    public class Document : Story
    {
        internal Document(string fullName, string content, CharFormat normal) : base(null, content, normal)
        {
            FullName = fullName;
            Name = System.IO.Path.GetFileName(fullName);
            Styles.Normal.Format = normal.Copy();
            Sections = new List<Section> { new Section(this, 1) };
            Selection = new Selection(this);
            TablesOfContents = new TablesOfContents(this);
        }

        public string FullName { get; private set; }
        public string Name { get; private set; }
        public Selection Selection { get; private set; }
        public Styles Styles { get; } = new Styles();
        public List<Section> Sections { get; private set; }
        public List<Table> Tables { get; } = new List<Table>();
        public ListTemplates ListTemplates { get; } = new ListTemplates();
        public TablesOfContents TablesOfContents { get; private set; }
        public Window ActiveWindow { get; } = new Window();
        internal Template template;

        // The body, then the first of each header and footer; NextStoryRange leads on.
        public IEnumerable StoryRanges
        {
            get
            {
                List<Range> stories = new List<Range> { Content };
                foreach (HeaderFooter hf in Sections[0].Headers.All.Concat(Sections[0].Footers.All))
                    if (hf.Exists) stories.Add(hf.Range);
                return stories;
            }
        }

        /// <summary>
        /// Writes no file in this stub and only copies back to the template for a document from
        /// OpenAsDocument, unlike Word, which saves the document to disk.
        /// </summary>
        public void Save() { if (template != null) template.Keep(this); }
        /// <summary>
        /// Does nothing in this stub, so the document stays in Documents, and it stays the active
        /// one if it was added last; Word closes the document and removes it from the collection.
        /// </summary>
        public void Close() { }

        internal void Print(StringBuilder sb)
        {
            sb.Append("== ").Append(Name).Append(": Normal ").Append(Styles.Normal.Describe())
              .Append(", sections ").Append(string.Join(" ", Sections.Select(x => x.PageSetup.SectionDirection == 0 ? "rtl" : "ltr")))
              .Append(", tables ").Append(string.Join(" ", Tables.Select(x => x.TableDirection == 0 ? "rtl" : "ltr")))
              .Append('\n');
            foreach (Section section in Sections)
                foreach (HeaderFooter hf in section.Headers.All.Concat(section.Footers.All))
                    if (hf.Exists && hf.Range.Text != "\r") hf.story.Print(sb, hf.Kind + " " + hf.Index + ": ");
            Print(sb, string.Empty);
        }
    }

    public class Window
    {
        public View View { get; } = new View();
    }

    public class View
    {
        public bool ShowFieldCodes { get; set; }
    }

    // The Normal template: new documents take its Normal style and section direction; a copy
    // opened as a document gives them back when saved.
    public class Template
    {
        private CharFormat normal = new CharFormat();
        private int sectionDirection = 1;

        internal Document New(string fullName, string content)
        {
            Document doc = new Document(fullName, content, normal);
            doc.Sections[0].PageSetup.SectionDirection = sectionDirection;
            return doc;
        }

        public Document OpenAsDocument()
        {
            Document doc = New("Normal.dotm", "\r");
            doc.template = this;
            return doc;
        }

        internal void Keep(Document doc)
        {
            normal = doc.Styles.Normal.Format.Copy();
            sectionDirection = doc.Sections[0].PageSetup.SectionDirection;
        }

        internal string Describe()
        {
            return Story.Describe(normal) + (normal.ReadingOrder == 0 ? " rtl" : " ltr") + ", sections " + (sectionDirection == 0 ? "rtl" : "ltr");
        }
    }

    public class Style
    {
        internal CharFormat Format = new CharFormat();
        public Font Font { get { return new Font(new[] { Format }); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(new[] { Format }); } }
        internal string Describe() { return Story.Describe(Format) + (Format.ReadingOrder == 0 ? " rtl" : " ltr"); }
    }

    public class Styles
    {
        internal readonly Style Normal = new Style();
        // -1 is wdStyleNormal.
        public Style Item(object Index)
        {
            // Only the Normal style, by -1 or by name, is found in this stub and any other index
            // throws, unlike Word, which also resolves its other built-in styles and user styles.
            if (Equals(Index, -1) || Equals(Index, "Normal")) return Normal;
            throw new ArgumentException("The requested member of the collection does not exist.");
        }
    }

    public class Section
    {
        internal Section(Document doc, int index)
        {
            Index = index;
            Headers = new HeadersFooters(doc, "header");
            Footers = new HeadersFooters(doc, "footer");
        }

        public int Index { get; private set; }
        public PageSetup PageSetup { get; } = new PageSetup();
        public HeadersFooters Headers { get; private set; }
        public HeadersFooters Footers { get; private set; }
    }

    public class PageSetup
    {
        public int SectionDirection { get; set; } = 1;   // wdSectionDirectionLtr; 0 is right-to-left
    }

    // Item 1 is the primary header or footer, 2 the first page's, 3 the even pages'; only the
    // primary one exists until a document asks for the others.
    public class HeadersFooters
    {
        internal readonly HeaderFooter[] All;

        internal HeadersFooters(Document doc, string kind)
        {
            All = Enumerable.Range(1, 3).Select(i => new HeaderFooter(doc, kind, i)).ToArray();
        }

        public HeaderFooter Item(int Index) { return All[Index - 1]; }
    }

    public class HeaderFooter
    {
        internal readonly Story story;
        internal readonly string Kind;

        internal HeaderFooter(Document doc, string kind, int index)
        {
            Kind = kind;
            Index = index;
            story = new Story(doc, "\r", doc.Styles.Normal.Format);
            Exists = index == 1;
        }

        public int Index { get; private set; }
        public bool Exists { get; set; }
        public bool LinkToPrevious { get; set; } = true;
        public Range Range { get { return story.Content; } }
    }

    public class Table
    {
        public int TableDirection { get; set; } = 1;     // wdTableDirectionLtr; 0 is right-to-left
    }
}
