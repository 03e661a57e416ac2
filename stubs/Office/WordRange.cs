// Stand-in for Word's Range, Selection, Paragraph, Font, ParagraphFormat and Find, over the
// in-memory document of WordDocument.cs. Positions count UTF-16 units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OfficeStandIn.Word
{
    public class Range : Span
    {
        internal readonly Story story;

        internal Range(Story story, int start, int end)
        {
            this.story = story;
            SetRange(start, end);
            story.live.Track(this);
        }

        public int Start { get { return start; } set { SetRange(value, Math.Max(value, end)); } }
        public int End { get { return end; } set { SetRange(Math.Min(start, value), value); } }

        public string Text
        {
            get { return story.text.ToString(start, end - start); }
            set
            {
                int s = start;
                story.RemoveFields(start, end);
                story.Replace(start, end, value ?? string.Empty);
                SetRange(s, s + (value ?? string.Empty).Length);
            }
        }

        public Range Duplicate { get { return new Range(story, start, end); } }

        public void SetRange(int Start, int End)
        {
            start = Math.Max(0, Math.Min(Start, story.text.Length));
            end = Math.Max(start, Math.Min(End, story.text.Length));
        }

        // Unit 2 is wdWord: the word around the range, with its trailing spaces.
        public int Expand(int Unit)
        {
            // Only wdWord is supported; Word's other units, such as wdSentence or wdParagraph,
            // throw here.
            if (Unit != 2) throw new NotSupportedException("Expand unit " + Unit);
            // At a paragraph's end the cursor belongs to the word before it.
            int at = start > 0 && story.text[start] == '\r' ? start - 1 : start;
            foreach (Range w in WordRanges(at, at))
            {
                int before = end - start;
                SetRange(w.start, Math.Max(end, w.end));
                return end - start - before;
            }
            return 0;
        }

        public void Select() { story.owner.Selection.SetRange(start, end); }

        public void InsertBefore(string Text)
        {
            int s = start, e = end;
            story.Replace(s, s, Text);
            SetRange(s, e + Text.Length);
        }

        public void Delete() { Text = string.Empty; }

        public Find Find { get { return new Find(this); } }
        public Characters Characters { get { return new Characters(this); } }
        public ListFormat ListFormat { get { return new ListFormat(this); } }

        // One section: no story follows.
        public Range NextStoryRange { get { return null; } }

        // The fields whose outermost field's result lies in the range, nested ones included.
        public Fields Fields
        {
            get
            {
                return new Fields(story, story.fields.Where(f =>
                {
                    Field o = f;
                    while (o.parent != null) o = o.parent;
                    return o.resultRange.start >= start && o.resultRange.end <= end;
                }));
            }
        }

        // The fragment's text and fields take the range's place; the range then holds them.
        public void InsertXML(string XML)
        {
            int s = start;
            Text = string.Empty;
            SetRange(s, Fields.Insert(story, s, XML));
        }

        public Paragraphs Paragraphs { get { return new Paragraphs(story, start, end); } }
        public IEnumerable Words { get { return WordRanges(start, end); } }
        public Font Font { get { return new Font(story.formats.Skip(start).Take(end - start).ToList()); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(Paragraphs.Marks()); } }

        // 0 wdLowerCase, 1 wdUpperCase, 2 wdTitleWord, 4 wdTitleSentence; Latin letters only.
        public int Case
        {
            // Any other value, such as wdToggleCase (5), lowercases every letter here, where Word
            // toggles the case or applies its other modes.
            set
            {
                string s = Text;
                char[] c = s.ToCharArray();
                bool wordStart = true, sentenceStart = true;
                for (int i = 0; i < c.Length; i++)
                {
                    if (char.IsSurrogate(c[i])) { wordStart = sentenceStart = false; continue; }
                    if (char.IsLetter(c[i]))
                    {
                        bool up = value == 1 || (value == 2 && wordStart) || (value == 4 && sentenceStart);
                        c[i] = up ? char.ToUpperInvariant(c[i]) : char.ToLowerInvariant(c[i]);
                        wordStart = sentenceStart = false;
                    }
                    else
                    {
                        wordStart = c[i] != '\'';
                        if (".!?\r".IndexOf(c[i]) >= 0) sentenceStart = true;
                    }
                }
                for (int i = 0; i < c.Length; i++)
                    if (c[i] != s[i]) story.text[start + i] = c[i];
            }
        }

        // Word's words: a run of letters, digits and marks, or one other character, with the
        // spaces that follow it; a paragraph mark stands alone.
        internal IEnumerable WordRanges(int from, int to)
        {
            string s = story.text.ToString();
            List<Range> words = new List<Range>();
            int i = 0;
            while (i < s.Length)
            {
                int b = i;
                if (IsWordChar(s, i)) while (i < s.Length && IsWordChar(s, i)) i += char.IsHighSurrogate(s[i]) ? 2 : 1;
                else i += char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;
                if (s[b] != '\r') while (i < s.Length && s[i] == ' ') i++;
                if (from == to ? b <= from && from < i : b < to && i > from)
                    words.Add(from == to ? new Range(story, b, i) : new Range(story, Math.Max(b, from), Math.Min(i, to)));
            }
            return words;
        }

        private static bool IsWordChar(string s, int i)
        {
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length)
            {
                UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(s, i);
                int cp = char.ConvertToUtf32(s[i], s[i + 1]);
                return cp >= 0x1E900 && cp <= 0x1E95F || cat == UnicodeCategory.OtherLetter;
            }
            return char.IsLetterOrDigit(s[i]) || CharUnicodeInfo.GetUnicodeCategory(s[i]) == UnicodeCategory.NonSpacingMark;
        }
    }

    public class Selection : Range
    {
        internal Selection(Document doc) : base(doc, 0, 0) { }

        public Range Range { get { return Duplicate; } }

        // Typing replaces the selection and leaves the cursor after the text.
        public void TypeText(string Text)
        {
            int s = start;
            story.Replace(start, end, Text);
            SetRange(s + Text.Length, s + Text.Length);
        }

        public void RtlPara() { ParagraphFormat.ReadingOrder = 0; }
        public void LtrPara() { ParagraphFormat.ReadingOrder = 1; }
        public void RtlRun() { foreach (CharFormat f in story.formats.Skip(start).Take(end - start)) f.RtlRun = true; }
    }

    public class Paragraph
    {
        private readonly Range anchor;   // a live point inside the paragraph

        internal Paragraph(Story story, int at) { anchor = new Range(story, at, at); }

        public Range Range
        {
            get
            {
                int s, e;
                anchor.story.ParagraphAt(anchor.start, out s, out e);
                return new Range(anchor.story, s, e);
            }
        }

        public void Indent() { Mark().Indent++; }
        public void Outdent() { CharFormat m = Mark(); m.Indent = Math.Max(0, m.Indent - 1); }

        private CharFormat Mark() { Range r = Range; return r.story.formats[r.End - 1]; }

        public Paragraph Next()
        {
            int e = Range.End;
            return e < anchor.story.text.Length ? new Paragraph(anchor.story, e) : null;
        }

        public Paragraph Previous()
        {
            int s = Range.Start, ps, pe;
            if (s == 0) return null;
            anchor.story.ParagraphAt(s - 1, out ps, out pe);
            return new Paragraph(anchor.story, ps);
        }
    }

    public class Characters
    {
        private readonly Range range;
        internal Characters(Range range) { this.range = range; }
        public Range First { get { return new Range(range.story, range.start, range.start + (char.IsHighSurrogate(range.story.text[range.start]) ? 2 : 1)); } }
    }

    public class Paragraphs : IEnumerable
    {
        private readonly List<Paragraph> list = new List<Paragraph>();

        internal Paragraphs(Story story, int start, int end)
        {
            int s, e;
            story.ParagraphAt(start, out s, out e);
            list.Add(new Paragraph(story, s));
            while (e < end && e < story.text.Length)
            {
                list.Add(new Paragraph(story, e));
                story.ParagraphAt(e, out s, out e);
            }
        }

        public int Count { get { return list.Count; } }
        public Paragraph First { get { return list[0]; } }
        public Paragraph Last { get { return list[list.Count - 1]; } }
        public Paragraph Item(int Index) { return list[Index - 1]; }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        internal List<CharFormat> Marks()
        {
            return list.Select(p => { Range r = p.Range; return r.story.formats[r.End - 1]; }).ToList();
        }
    }

    // Reads a value when all the characters (or the style) agree, "" when they differ.
    public class Font
    {
        private readonly IList<CharFormat> formats;
        internal Font(IList<CharFormat> formats) { this.formats = formats; }

        private string Get(Func<CharFormat, string> slot) { return Formats.Agreed(formats, slot, string.Empty); }

        public string Name { get { return Get(f => f.Name); } set { foreach (CharFormat f in formats) f.Name = value; } }
        public string NameAscii { get { return Get(f => f.NameAscii); } set { foreach (CharFormat f in formats) f.NameAscii = value; } }
        public string NameOther { get { return Get(f => f.NameOther); } set { foreach (CharFormat f in formats) f.NameOther = value; } }
        public string NameBi { get { return Get(f => f.NameBi); } set { foreach (CharFormat f in formats) f.NameBi = value; } }
    }

    public class ParagraphFormat
    {
        private readonly IList<CharFormat> marks;
        internal ParagraphFormat(IList<CharFormat> marks) { this.marks = marks; }

        // 9999999 is wdUndefined, for paragraphs that differ.
        public int ReadingOrder
        {
            get { return Formats.Agreed(marks, m => m.ReadingOrder, 9999999); }
            set { foreach (CharFormat m in marks) m.ReadingOrder = value; }
        }
    }

    public class Replacement
    {
        public string Text { get; set; } = string.Empty;
        public void ClearFormatting() { }
    }

    // Literal, case-sensitive search over its range.
    public class Find
    {
        private readonly Range range;
        internal Find(Range range) { this.range = range; }

        public string Text { get; set; } = string.Empty;
        public Replacement Replacement { get; } = new Replacement();
        public bool Forward { get; set; } = true;
        public int Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchAllWordForms { get; set; }
        public void ClearFormatting() { }

        // Replace: 0 wdReplaceNone (the range moves to what is found), 1 wdReplaceOne, 2 wdReplaceAll.
        public bool Execute(int Replace = 0)
        {
            if (Text.Length == 0) return false;
            bool found = false;
            int pos = range.Start;
            while (true)
            {
                int i = pos > range.End ? -1 : range.story.text.ToString().IndexOf(Text, pos, range.End - pos, StringComparison.Ordinal);
                if (i < 0) return found;
                found = true;
                if (Replace == 0) { range.SetRange(i, i + Text.Length); return true; }
                new Range(range.story, i, i + Text.Length).Text = Replacement.Text;
                pos = i + Replacement.Text.Length;
                if (Replace == 1) return true;
            }
        }
    }
}
