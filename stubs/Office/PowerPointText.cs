// Stand-in for PowerPoint's text: a shape's text with each character's format, and TextRange2
// over it, live, counted from 1. Paragraphs is both a collection (tr.Paragraphs.Count) and a
// call (tr.Paragraphs(i, 1)), so the text range answers late-bound calls itself.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace OfficeStandIn.PowerPoint
{
    /// <summary>
    /// Keeps a shape's text as one buffer that ends in a final mark, with one format object per
    /// character. TextRange2 objects hold start and end offsets registered with the story's live
    /// spans, so each edit through Replace moves them. Paragraph and run ranges are cut from the
    /// buffer on demand. Font2, ParagraphFormat2 and BulletFormat2 read and write the very format
    /// objects of the characters or paragraph marks they cover, and Print writes each paragraph's
    /// direction, bullet and font changes as text.
    /// </summary>
    public class TextStory
    {
        internal readonly Shape shape;
        internal readonly StringBuilder text;           // ends with a mark of its own for the last paragraph
        internal readonly List<TextFormat> formats = new List<TextFormat>();
        internal readonly Spans live = new Spans();

        internal TextStory(Shape shape, string content, TextFormat format)
        {
            this.shape = shape;
            text = new StringBuilder(content + "\r");
            for (int i = 0; i < text.Length; i++) formats.Add(format.Copy());
        }

        internal string Visible { get { return text.ToString(0, text.Length - 1); } }
        internal TextRange2 Whole()
        {
            TextRange2 whole = new TextRange2(this, 0, text.Length - 1, 1);
            whole.span.open = true;
            return whole;
        }

        // Replaces [s, e) with t: the new characters and marks keep the formats of the old ones
        // in turn, then take the format of the text they join; a new paragraph takes the format
        // of the one it splits.
        internal void Replace(int s, int e, string t)
        {
            TextFormat like = formats[s == e ? Math.Max(0, s - 1) : s];
            TextFormat para = formats[text.ToString().IndexOf('\r', e)];
            Queue<TextFormat> marks = new Queue<TextFormat>(), chars = new Queue<TextFormat>();
            for (int i = s; i < e; i++) (text[i] == '\r' ? marks : chars).Enqueue(formats[i]);
            text.Remove(s, e - s).Insert(s, t);
            formats.RemoveRange(s, e - s);
            formats.InsertRange(s, t.Select(c => c == '\r'
                ? (marks.Count > 0 ? marks.Dequeue() : para).Copy()
                : (chars.Count > 0 ? chars.Dequeue() : like).Copy()).ToList());
            live.Replaced(s, e, t.Length);
        }

        // The paragraphs that [start, end) touches, each to past its mark (the last to its end);
        // a range reaching the end touches the last paragraph, empty or not.
        internal List<int[]> ParagraphSpans(int start, int end)
        {
            string s = text.ToString();
            List<int[]> spans = new List<int[]>();
            int ps = start == 0 ? 0 : s.LastIndexOf('\r', start - 1) + 1;
            do
            {
                int mark = s.IndexOf('\r', ps);
                int pe = mark == s.Length - 1 ? mark : mark + 1;
                spans.Add(new[] { ps, pe });
                ps = mark + 1;
            } while (ps < s.Length && (ps < end || end == s.Length - 1));
            return spans;
        }

        // Runs of one format within [start, end), split after paragraph marks.
        internal List<int[]> RunSpans(int start, int end)
        {
            List<int[]> spans = new List<int[]>();
            for (int i = start; i < end; i++)
                if (i == start || text[i - 1] == '\r' || Font2.Describe(formats[i]) != Font2.Describe(formats[i - 1])) spans.Add(new[] { i, i + 1 });
                else spans[spans.Count - 1][1] = i + 1;
            if (spans.Count == 0) spans.Add(new[] { start, end });
            return spans;
        }

        internal void Print(StringBuilder sb, string indent)
        {
            foreach (int[] p in ParagraphSpans(0, text.Length - 1))
            {
                TextFormat mark = formats[p[1] == text.Length - 1 ? p[1] : p[1] - 1];
                sb.Append(indent).Append(mark.TextDirection == 2 ? "rtl" : "ltr").Append(mark.Bullet != 0 ? " •" : "").Append(" | ");
                string font = null;
                for (int i = p[0]; i < p[1] && text[i] != '\r'; i++)
                {
                    string f = Font2.Describe(formats[i]);
                    if (f != font) sb.Append('{').Append(f).Append('}');
                    font = f;
                    sb.Append(Word.Story.Visible(text[i]));
                }
                sb.Append('\n');
            }
        }
    }

    public class TextRange2 : DynamicObject
    {
        internal readonly TextStory story;
        internal readonly Span span = new Span();
        private readonly int count;

        internal TextRange2(TextStory story, int start, int end, int count = -1)
        {
            this.story = story;
            span.start = start;
            span.end = end;
            this.count = count;
            story.live.Track(span);
        }

        public string Text
        {
            get { return story.text.ToString(span.start, span.end - span.start); }
            set
            {
                int s = span.start;
                story.Replace(span.start, span.end, value ?? string.Empty);
                span.start = s;
                span.end = s + (value ?? string.Empty).Length;
            }
        }

        public int Start { get { return span.start + 1; } }
        public int Length { get { return span.end - span.start; } }
        public int Count { get { return count >= 0 ? count : Length; } }

        public TextRange2 Paragraphs { get { return Pick(story.ParagraphSpans(span.start, span.end), -1, -1); } }
        public TextRange2 Runs(int Start = -1, int Length = -1) { return Pick(story.RunSpans(span.start, span.end), Start, Length); }

        public TextRange2 Characters(int Start, int Length)
        {
            int s = Math.Min(span.start + Start - 1, span.end);
            return new TextRange2(story, s, Math.Min(s + Length, span.end));
        }

        // Paragraphs(Start, Length), as a call.
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            if (binder.Name != "Paragraphs") return false;
            result = Pick(story.ParagraphSpans(span.start, span.end), args.Length > 0 ? Convert.ToInt32(args[0]) : -1, args.Length > 1 ? Convert.ToInt32(args[1]) : 1);
            return true;
        }

        // Items Start to Start + Length - 1 (from 1) of the spans, or all of them.
        private TextRange2 Pick(List<int[]> spans, int start, int length)
        {
            if (start < 0) return new TextRange2(story, spans[0][0], spans[spans.Count - 1][1], spans.Count);
            int last = Math.Min(spans.Count, start + Math.Max(1, length) - 1);
            if (start > last) return new TextRange2(story, span.end, span.end, 0);
            return new TextRange2(story, spans[start - 1][0], spans[last - 1][1], last - start + 1);
        }

        public TextRange2 InsertBefore(string NewText)
        {
            int s = span.start, e = span.end;
            story.Replace(s, s, NewText);
            span.start = s;
            span.end = e + NewText.Length;
            return new TextRange2(story, s, s + NewText.Length);
        }

        public void Delete() { Text = string.Empty; }

        public void Select()
        {
            story.shape.Parent.presentation.app.ActiveWindow.Selection.Set(story.shape, new TextRange2(story, span.start, span.end));
        }

        public Font2 Font { get { return new Font2(story.formats.Skip(span.start).Take(span.end - span.start).ToList()); } }

        public ParagraphFormat2 ParagraphFormat
        {
            get
            {
                return new ParagraphFormat2(story.ParagraphSpans(span.start, span.end)
                    .Select(p => story.formats[p[1] == story.text.Length - 1 ? p[1] : p[1] - 1]).ToList());
            }
        }

        public TextFrame2 Parent { get { return story.shape.TextFrame2; } }
    }

    // Reads a value when all the characters agree, "" when they differ.
    public class Font2
    {
        private readonly IList<TextFormat> formats;
        internal Font2(IList<TextFormat> formats) { this.formats = formats; }

        private string Get(Func<TextFormat, string> slot) { return Formats.Agreed(formats, slot, string.Empty); }

        /// <summary>
        /// Font2 here carries only the four font name properties, unlike PowerPoint's Font2, which
        /// also has size, bold and more.
        /// </summary>
        public string Name { get { return Get(f => f.Name); } set { foreach (TextFormat f in formats) f.Name = value; } }
        public string NameComplexScript { get { return Get(f => f.NameComplexScript); } set { foreach (TextFormat f in formats) f.NameComplexScript = value; } }
        public string NameOther { get { return Get(f => f.NameOther); } set { foreach (TextFormat f in formats) f.NameOther = value; } }
        public string NameAscii { get { return Get(f => f.NameAscii); } set { foreach (TextFormat f in formats) f.NameAscii = value; } }

        internal static string Describe(TextFormat f)
        {
            return f.Name == f.NameComplexScript && f.Name == f.NameAscii && f.Name == f.NameOther ? f.Name
                : f.Name + "/cs " + f.NameComplexScript;
        }
    }

    // -2 is msoMixed, for paragraphs that differ.
    public class ParagraphFormat2
    {
        private readonly IList<TextFormat> marks;
        internal ParagraphFormat2(IList<TextFormat> marks) { this.marks = marks; }

        public int TextDirection
        {
            get { return Formats.Agreed(marks, m => m.TextDirection, -2); }
            set { foreach (TextFormat m in marks) m.TextDirection = value; }
        }

        public BulletFormat2 Bullet { get { return new BulletFormat2(marks); } }
    }

    public class BulletFormat2
    {
        private readonly IList<TextFormat> marks;
        internal BulletFormat2(IList<TextFormat> marks) { this.marks = marks; }

        public int Visible
        {
            get { return Formats.Agreed(marks, m => m.Bullet, -2); }
            set { foreach (TextFormat m in marks) m.Bullet = value; }
        }
    }
}
