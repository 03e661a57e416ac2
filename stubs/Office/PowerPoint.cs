// Stand-in for Microsoft PowerPoint's object model, held in memory: the members that the ADLaM
// add-in calls, under PowerPoint's names, doing to in-memory presentations what PowerPoint does
// to real ones in the plainest way. Not PowerPoint: no layout or rendering; a slide number
// placeholder holds its slide's number as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace OfficeStandIn.PowerPoint
{
    // The formatting a character carries; a paragraph's own sits on its last character.
    public class TextFormat
    {
        /// <summary>
        /// Keeps presentations, slides, shapes and the window's selection as plain lists and
        /// fields. Application.Open builds the slides, Select sets the selection that TypeKey then
        /// edits, and Print walks the text of every presentation.
        /// </summary>
        public string Name = "Calibri", NameComplexScript = "Arial", NameOther = "Calibri", NameAscii = "Calibri";
        public int TextDirection = 1;   // ppDirectionLeftToRight; 2 is right-to-left
        public int Bullet;              // msoFalse; -1 is msoTrue

        public TextFormat Copy() { return (TextFormat)MemberwiseClone(); }
    }

    public class Application : IHostApplication
    {
        public Application() { ActiveWindow = new DocumentWindow(); }

        public string Name { get { return "Microsoft PowerPoint"; } }
        public Presentations Presentations { get; } = new Presentations();
        public Presentation ActivePresentation
        {
            get
            {
                if (Presentations.Count == 0) throw new InvalidOperationException("No presentation is open.");
                // Gives the presentation opened last, while PowerPoint gives the one shown in the
                // active window.
                return Presentations.Item(Presentations.Count);
            }
        }
        public DocumentWindow ActiveWindow { get; private set; }

        // The host's side: the slide pane, typing into the selected text, and printing.
        public string WindowClass { get { return "paneClassDC"; } }
        public void TypeKey(string text) { ActiveWindow.Selection.TypeText(text); }

        // One slide a line, holding one text box whose paragraphs are split by '|'.
        public void Open(string fullName, string[] lines)
        {
            Presentation p = new Presentation(this, fullName);
            foreach (string line in lines)
                p.Slides.Add().Shapes.Add(Shape.NewTextBox("Text 1", line.Replace('|', '\r'), -1));
            Presentations.Add(p);
        }

        // #NAME selects a shape of the first slide that has it; any other spec (see Selecting)
        // picks text in the first shape whose text holds it, or @N-M in the selected shape.
        public void Select(string spec)
        {
            Selection sel = ActiveWindow.Selection;
            List<Shape> shapes = ActivePresentation.Slides.Cast<Slide>().SelectMany(s => s.Shapes.Cast<Shape>()).SelectMany(Shape.WithText).ToList();
            if (spec.StartsWith("#"))
            {
                sel.Set(shapes.First(s => s.Name == spec.Substring(1)), null);
                return;
            }
            foreach (Shape shape in spec.StartsWith("@") && sel.shape != null ? new List<Shape> { sel.shape } : shapes)
            {
                int s, e;
                try { Selecting.Resolve(shape.story.Visible, spec, out s, out e); }
                catch (ArgumentException) { continue; }
                sel.Set(shape, new TextRange2(shape.story, s, e));
                return;
            }
            throw new ArgumentException("Not in any text: " + spec);
        }

        public string Print()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Presentation p in Presentations) p.Print(sb);
            return sb.ToString();
        }
    }

    public class DocumentWindow
    {
        public Selection Selection { get; } = new Selection();
    }

    // Type 0 is ppSelectionNone, 2 ppSelectionShapes, 3 ppSelectionText.
    public class Selection
    {
        internal Shape shape;
        private TextRange2 text;

        internal void Set(Shape shape, TextRange2 text) { this.shape = shape; this.text = text; }

        /// <summary>
        /// Never gives 1 (ppSelectionSlides), which PowerPoint reports when whole slides are
        /// selected.
        /// </summary>
        public int Type { get { return text != null ? 3 : shape != null ? 2 : 0; } }
        public TextRange2 TextRange2 { get { if (text == null) throw new InvalidOperationException("Nothing is selected."); return text; } }
        /// <summary>
        /// With nothing selected this gives an empty range, while PowerPoint raises an error.
        /// </summary>
        public ShapeRange ShapeRange { get { return new ShapeRange(shape == null ? new Shape[0] : new[] { shape }); } }

        // Typing replaces the selected text and leaves the cursor after it.
        internal void TypeText(string s)
        {
            if (text == null) return;
            text.Text = s;
            text.span.start = text.span.end;
        }
    }

    public class ShapeRange : IEnumerable
    {
        private readonly Shape[] shapes;
        internal ShapeRange(Shape[] shapes) { this.shapes = shapes; }
        public int Count { get { return shapes.Length; } }
        public Shape Item(int Index) { return shapes[Index - 1]; }
        public IEnumerator GetEnumerator() { return shapes.GetEnumerator(); }
    }

    public class Presentations : IEnumerable
    {
        private readonly List<Presentation> list = new List<Presentation>();
        internal void Add(Presentation p) { list.Add(p); }
        public int Count { get { return list.Count; } }
        public Presentation Item(int Index) { return list[Index - 1]; }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public class Presentation
    {
        internal readonly Application app;

        internal Presentation(Application app, string fullName)
        {
            this.app = app;
            FullName = fullName;
            Name = System.IO.Path.GetFileName(fullName);
            SlideMaster = new Master(this, "Slide Master");
            SlideMaster.CustomLayouts.Add(new SlideBase(this, "Title and Content"));
            foreach (SlideBase s in new[] { SlideMaster, SlideMaster.CustomLayouts[0] })
                s.Shapes.Add(Shape.NewSlideNumber("\u2039#\u203A"));
            NotesMaster = new Master(this, "Notes Master");
            HandoutMaster = new Master(this, "Handout Master");
            Slides = new Slides(this);
        }

        public string FullName { get; private set; }
        public string Name { get; private set; }
        public Slides Slides { get; private set; }
        public Master SlideMaster { get; private set; }
        public Master NotesMaster { get; private set; }
        public Master HandoutMaster { get; private set; }

        internal void Print(StringBuilder sb)
        {
            sb.Append("== ").Append(Name).Append('\n');
            foreach (Slide s in Slides) s.Print(sb, "slide " + s.SlideIndex);
            SlideMaster.Print(sb, "master");
            SlideMaster.CustomLayouts[0].Print(sb, "layout");
        }
    }

    // A slide, a layout or a master: a name and shapes.
    public class SlideBase
    {
        internal readonly Presentation presentation;

        internal SlideBase(Presentation presentation, string name)
        {
            this.presentation = presentation;
            Name = name;
            Shapes = new Shapes(this);
        }

        public string Name { get; private set; }
        public Shapes Shapes { get; private set; }

        internal void Print(StringBuilder sb, string what)
        {
            foreach (Shape shape in Shapes.Cast<Shape>().SelectMany(Shape.WithText))
                shape.story.Print(sb, what + " " + shape.Name + ": ");
        }
    }

    public class Master : SlideBase
    {
        internal Master(Presentation p, string name) : base(p, name) { }
        public List<SlideBase> CustomLayouts { get; } = new List<SlideBase>();
    }

    public class Slide : SlideBase
    {
        internal Slide(Presentation p, int index) : base(p, "Slide" + index)
        {
            SlideIndex = index;
            HeadersFooters = new HeadersFooters(this);
        }

        public int SlideIndex { get; private set; }
        /// <summary>
        /// Always the first layout, while PowerPoint gives the layout that this slide uses.
        /// </summary>
        public SlideBase CustomLayout { get { return presentation.SlideMaster.CustomLayouts[0]; } }
        public HeadersFooters HeadersFooters { get; private set; }
    }

    public class Slides : IEnumerable
    {
        private readonly List<Slide> list = new List<Slide>();
        private readonly Presentation presentation;
        internal Slides(Presentation p) { presentation = p; }

        internal Slide Add()
        {
            Slide s = new Slide(presentation, list.Count + 1);
            list.Add(s);
            return s;
        }

        public int Count { get { return list.Count; } }
        public Slide this[int index] { get { return list[index - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public class HeadersFooters
    {
        internal HeadersFooters(Slide slide) { SlideNumber = new SlideNumberFooter(slide); }
        public SlideNumberFooter SlideNumber { get; private set; }
    }

    // Shown, a slide number placeholder holding the slide's number stands on the slide.
    public class SlideNumberFooter
    {
        private readonly Slide slide;
        internal SlideNumberFooter(Slide slide) { this.slide = slide; }

        private Shape Placeholder()
        {
            return slide.Shapes.Cast<Shape>().FirstOrDefault(s => s.PlaceholderFormat != null && s.PlaceholderFormat.Type == 13);
        }

        public int Visible
        {
            get { return Placeholder() != null ? -1 : 0; }
            set
            {
                Shape p = Placeholder();
                if (value != 0 && p == null) slide.Shapes.Add(Shape.NewSlideNumber(slide.SlideIndex.ToString()));
                if (value == 0 && p != null) slide.Shapes.Remove(p);
            }
        }
    }

    public class Shapes : IEnumerable
    {
        private readonly List<Shape> list = new List<Shape>();
        internal readonly SlideBase parent;
        internal Shapes(SlideBase parent) { this.parent = parent; }

        public Shape Add(Shape shape)
        {
            shape.Adopt(parent, list.Count + 1);
            list.Add(shape);
            return shape;
        }

        internal void Remove(Shape shape) { list.Remove(shape); }

        public int Count { get { return list.Count; } }
        public Shape this[int index] { get { return list[index - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    // Type 1 is msoAutoShape, 6 msoGroup, 14 msoPlaceholder, 17 msoTextBox, 19 msoTable.
    public class Shape
    {
        internal TextStory story;
        private readonly List<Shape> items = new List<Shape>();
        private Shape[,] cells;

        private Shape(string name, int type) { Name = name; Type = type; }

        public static Shape NewTextBox(string name, string text, int bullets = 0)
        {
            Shape s = new Shape(name, 17);
            s.story = new TextStory(s, text, new TextFormat { Bullet = bullets });
            return s;
        }

        public static Shape NewGroup(string name, params Shape[] items)
        {
            Shape s = new Shape(name, 6);
            s.items.AddRange(items);
            return s;
        }

        public static Shape NewTable(string name, string[,] texts)
        {
            Shape s = new Shape(name, 19);
            s.cells = new Shape[texts.GetLength(0), texts.GetLength(1)];
            for (int r = 0; r < texts.GetLength(0); r++)
                for (int c = 0; c < texts.GetLength(1); c++)
                    s.cells[r, c] = NewTextBox("Cell", texts[r, c]);
            return s;
        }

        internal static Shape NewSlideNumber(string text)
        {
            Shape s = NewTextBox("Slide Number", text);
            s.Type = 14;
            s.PlaceholderFormat = new PlaceholderFormat { Type = 13 };
            return s;
        }

        internal void Adopt(SlideBase parent, int id)
        {
            Parent = parent;
            // The id is the shape's position plus one, so a shape added after a removal can share
            // an id with another shape, and group items and table cells take their container's id.
            // PowerPoint gives every shape on a slide its own id.
            Id = id;
            foreach (Shape s in items.Concat(cells == null ? new Shape[0] : cells.Cast<Shape>())) s.Adopt(parent, id);
        }

        // The shapes that hold text: this one, its group's items, its table's cells.
        internal static IEnumerable<Shape> WithText(Shape s)
        {
            if (s.story != null) yield return s;
            foreach (Shape inner in s.items.Concat(s.cells == null ? new Shape[0] : s.cells.Cast<Shape>()))
                foreach (Shape t in WithText(inner)) yield return t;
        }

        public string Name { get; private set; }
        public int Id { get; private set; }
        public int Type { get; private set; }
        public SlideBase Parent { get; private set; }
        public PlaceholderFormat PlaceholderFormat { get; private set; }
        public int HasTextFrame { get { return story != null ? -1 : 0; } }
        public int HasTable { get { return cells != null ? -1 : 0; } }
        public Table Table { get { return new Table(cells); } }
        public ShapeRange GroupItems { get { return new ShapeRange(items.ToArray()); } }
        public TextFrame2 TextFrame2 { get { return new TextFrame2(this); } }
    }

    public class PlaceholderFormat
    {
        public int Type { get; internal set; }   // 13 is ppPlaceholderSlideNumber
    }

    public class Table
    {
        private readonly Shape[,] cells;
        internal Table(Shape[,] cells) { this.cells = cells; }
        public TableLines Rows { get { return new TableLines(cells.GetLength(0)); } }
        public TableLines Columns { get { return new TableLines(cells.GetLength(1)); } }
        public Cell Cell(int Row, int Column) { return new Cell(cells[Row - 1, Column - 1]); }
    }

    public class TableLines
    {
        internal TableLines(int n) { Count = n; }
        public int Count { get; private set; }
    }

    public class Cell
    {
        internal Cell(Shape shape) { Shape = shape; }
        public Shape Shape { get; private set; }
    }

    public class TextFrame2
    {
        private readonly Shape shape;
        internal TextFrame2(Shape shape) { this.shape = shape; }
        public TextRange2 TextRange { get { return shape.story.Whole(); } }
    }
}
