// Stand-in for Word's fields: Range.InsertXML reads the WordprocessingML fragment the add-in
// builds, inserts the text of its runs and records each field (fldChar begin, separate, end
// around instrText) with its code and result; Fields.Update works the results out again.
// It knows the fields the add-in uses: PAGE and NUMPAGES (one page), "=" (Arithmetic) with the
// \# switch, and IF with a comparison and two texts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace OfficeStandIn.Word
{
    /// <summary>
    /// Parses the fragment's runs in order and keeps a stack of open fields, so each nested field
    /// lands in its parent's code or result parts. Only the results of outermost fields are written
    /// into the story; nested results and all codes get detached stories of their own. Update
    /// evaluates outer fields from last to first, putting nested results into their codes, and
    /// shifts the saved positions of later fields by each change in length.
    /// </summary>
    public class Field
    {
        internal readonly List<object> codeParts = new List<object>();     // text, or nested fields
        internal readonly List<object> resultParts = new List<object>();
        internal readonly CharFormat format;
        internal Field parent;
        internal bool inResult;
        internal Range resultRange;
        internal Range codeRange;

        internal Field(CharFormat format) { this.format = format; }

        public Range Code { get { return codeRange; } }
        public Range Result { get { return resultRange; } }

        internal static string Flat(List<object> parts, bool codes)
        {
            return string.Concat(parts.Select(p => p as string ?? Flat(codes ? ((Field)p).codeParts : ((Field)p).resultParts, codes)));
        }

        internal string Evaluate()
        {
            string c = string.Concat(codeParts.Select(p => p as string ?? ((Field)p).Evaluate())).Trim();
            string word = c.Split(' ')[0].ToUpperInvariant();
            if (word == "PAGE" || word == "NUMPAGES") return "1";
            if (c.StartsWith("="))
            {
                int sw = c.IndexOf("\\#", StringComparison.Ordinal);
                double v = Arithmetic.Evaluate(sw < 0 ? c.Substring(1) : c.Substring(1, sw - 1), null);
                return v.ToString(sw < 0 ? "0.##########" : "0", CultureInfo.InvariantCulture);
            }
            if (word == "IF")
            {
                List<string> t = Tokens(c.Substring(2));
                if (t.Count < 3) return string.Empty;
                double a, b;
                bool numbers = double.TryParse(t[0], NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                    & double.TryParse(t[2], NumberStyles.Float, CultureInfo.InvariantCulture, out b);
                int cmp = numbers ? a.CompareTo(b) : string.CompareOrdinal(t[0], t[2]);
                bool yes = t[1] == "=" ? cmp == 0 : t[1] == "<>" ? cmp != 0 : t[1] == ">" ? cmp > 0
                    : t[1] == "<" ? cmp < 0 : t[1] == ">=" ? cmp >= 0 : t[1] == "<=" && cmp <= 0;
                int pick = yes ? 3 : 4;
                return pick < t.Count ? t[pick] : string.Empty;
            }
            return "Error! Unknown field " + word;
        }

        // Words split by spaces; a quoted text is one word, without its quotes.
        private static List<string> Tokens(string s)
        {
            List<string> t = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == ' ') { i++; continue; }
                if (s[i] == '"')
                {
                    int close = s.IndexOf('"', i + 1);
                    if (close < 0) close = s.Length;
                    t.Add(s.Substring(i + 1, close - i - 1));
                    i = close + 1;
                    continue;
                }
                int end = s.IndexOf(' ', i);
                if (end < 0) end = s.Length;
                t.Add(s.Substring(i, end - i));
                i = end;
            }
            return t;
        }
    }

    public class Fields : IEnumerable
    {
        private readonly Story story;
        private readonly List<Field> list;

        internal Fields(Story story, IEnumerable<Field> fields) { this.story = story; list = fields.ToList(); }

        public int Count { get { return list.Count; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        // Each outer field gets its result again; the results after it keep their places.
        public int Update()
        {
            List<Field> outer = list.Where(f => f.parent == null).OrderBy(f => f.resultRange.start).ToList();
            List<int[]> at = outer.Select(f => new[] { f.resultRange.start, f.resultRange.end }).ToList();
            for (int i = outer.Count - 1; i >= 0; i--)
            {
                string v = outer[i].Evaluate();
                int delta = v.Length - (at[i][1] - at[i][0]);
                story.Replace(at[i][0], at[i][1], v, story.formats.Count > at[i][0] && at[i][1] > at[i][0] ? story.formats[at[i][0]] : outer[i].format);
                at[i][1] = at[i][0] + v.Length;
                for (int j = i + 1; j < outer.Count; j++) { at[j][0] += delta; at[j][1] += delta; }
                for (int j = i; j < outer.Count; j++) outer[j].resultRange.SetRange(at[j][0], at[j][1]);
            }
            return outer.Count;
        }

        // Reads a WordprocessingML fragment into the story at a position; returns its end.
        internal static int Insert(Story story, int pos, string xml)
        {
            XNamespace w = "http://schemas.microsoft.com/office/word/2003/wordml";
            XElement root = XElement.Parse(xml);
            XElement p = root.Descendants(w + "p").FirstOrDefault();
            Stack<Field> open = new Stack<Field>();
            foreach (XElement run in root.Descendants(w + "r"))
            {
                CharFormat f = story.formats[Math.Max(0, Math.Min(pos, story.formats.Count - 1))].Copy();
                XElement fonts = run.Element(w + "rPr") == null ? null : run.Element(w + "rPr").Element(w + "rFonts");
                if (fonts != null)
                {
                    f.Name = f.NameAscii = (string)fonts.Attribute(w + "ascii") ?? f.Name;
                    f.NameOther = (string)fonts.Attribute(w + "h-ansi") ?? f.NameOther;
                    f.NameBi = (string)fonts.Attribute(w + "cs") ?? f.NameBi;
                }
                XElement ch = run.Element(w + "fldChar");
                string kind = ch == null ? null : (string)ch.Attribute(w + "fldCharType");
                string instr = (string)run.Element(w + "instrText");
                string t = (string)run.Element(w + "t");
                if (kind == "begin") { Field nf = new Field(f) { parent = open.Count > 0 ? open.Peek() : null }; open.Push(nf); }
                else if (kind == "separate") open.Peek().inResult = true;
                else if (kind == "end")
                {
                    Field done = open.Pop();
                    done.codeRange = new Story(story.owner, Field.Flat(done.codeParts, true), done.format).Content;
                    if (done.parent != null)
                    {
                        (done.parent.inResult ? done.parent.resultParts : done.parent.codeParts).Add(done);
                        done.resultRange = new Story(story.owner, Field.Flat(done.resultParts, false), done.format).Content;
                    }
                    else
                    {
                        string shown = Field.Flat(done.resultParts, false);
                        story.Replace(pos, pos, shown, f);
                        done.resultRange = new Range(story, pos, pos + shown.Length);
                        pos += shown.Length;
                    }
                    story.fields.Add(done);
                }
                else if (instr != null) open.Peek().codeParts.Add(instr);
                else if (t != null && open.Count > 0) (open.Peek().inResult ? open.Peek().resultParts : open.Peek().codeParts).Add(t);
                else if (t != null) { story.Replace(pos, pos, t, f); pos += t.Length; }
            }
            if (p != null && p.Descendants(w + "bidi").Any()) new Range(story, pos, pos).ParagraphFormat.ReadingOrder = 0;
            return pos;
        }
    }
}
