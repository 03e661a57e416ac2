// Stand-in for Word's list templates, list formatting and tables of contents, over the
// in-memory documents of WordDocument.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OfficeStandIn.Word
{
    public class ListTemplate
    {
        internal ListTemplate(bool outline, string name)
        {
            OutlineNumbered = outline;
            Name = name;
            ListLevels = new ListLevels();
        }

        public string Name { get; private set; }
        public bool OutlineNumbered { get; private set; }
        public ListLevels ListLevels { get; private set; }
    }

    public class ListLevels
    {
        private readonly ListLevel[] levels = Enumerable.Range(1, 9).Select(i => new ListLevel { NumberFormat = "%" + i + "." }).ToArray();
        public ListLevel Item(int Index) { return levels[Index - 1]; }
    }

    public class ListLevel
    {
        internal readonly CharFormat format = new CharFormat();
        public int NumberStyle { get; set; }
        public string NumberFormat { get; set; }
        public int TrailingCharacter { get; set; }
        public int StartAt { get; set; } = 1;
        public int Alignment { get; set; }
        public float NumberPosition { get; set; }
        public float TextPosition { get; set; }
        public float TabPosition { get; set; }
        public int ResetOnHigher { get; set; }
        public Font Font { get { return new Font(new[] { format }); } }
    }

    public class ListTemplates : IEnumerable
    {
        private readonly List<ListTemplate> list = new List<ListTemplate>();

        public ListTemplate Add(bool OutlineNumbered, string Name)
        {
            ListTemplate t = new ListTemplate(OutlineNumbered, Name);
            list.Add(t);
            return t;
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    // The list numbering of a range's paragraphs: a template and a level on each mark.
    public class ListFormat
    {
        private readonly Range range;
        internal ListFormat(Range range) { this.range = range; }

        private List<CharFormat> Marks() { return range.Paragraphs.Marks(); }

        // 0 wdListNoNumbering, 3 wdListSimpleNumbering, 4 wdListOutlineNumbering.
        public int ListType
        {
            get
            {
                ListTemplate t = Marks()[0].List;
                return t == null ? 0 : t.OutlineNumbered ? 4 : 3;
            }
        }

        public int ListLevelNumber
        {
            get { return Marks()[0].ListLevel; }
            set { foreach (CharFormat m in Marks()) if (m.List != null) m.ListLevel = Math.Max(1, Math.Min(9, value)); }
        }

        // The number of the first paragraph, counted over the paragraphs of its template.
        public string ListString
        {
            // The number is always written in decimal digits, and deeper levels always restart
            // under a higher one; Word formats each level by its NumberStyle (roman numerals,
            // letters and so on) and honours ResetOnHigher.
            get
            {
                CharFormat first = Marks()[0];
                if (first.List == null) return string.Empty;
                int[] counters = new int[10];
                foreach (Paragraph p in range.story.Paragraphs)
                {
                    CharFormat m = p.Range.story.formats[p.Range.End - 1];
                    if (m.List != first.List) continue;
                    counters[m.ListLevel]++;
                    for (int k = m.ListLevel + 1; k < 10; k++) counters[k] = 0;
                    if (m == first) break;
                }
                StringBuilder s = new StringBuilder(first.List.ListLevels.Item(first.ListLevel).NumberFormat);
                for (int k = 1; k <= first.ListLevel; k++)
                    s.Replace("%" + k, (counters[k] + first.List.ListLevels.Item(k).StartAt - 1).ToString());
                return s.ToString();
            }
        }

        public void RemoveNumbers() { foreach (CharFormat m in Marks()) m.List = null; }
        public void ListIndent() { ListLevelNumber = ListLevelNumber + 1; }
        public void ListOutdent() { ListLevelNumber = ListLevelNumber - 1; }

        /// <summary>
        /// ContinuePreviousList and ApplyTo are ignored in this stub, so numbering always follows
        /// the counting in ListString, and only the range's own paragraphs change; Word uses them
        /// to continue or restart numbering and to choose how much of the list to change.
        /// </summary>
        public void ApplyListTemplate(ListTemplate ListTemplate, bool ContinuePreviousList = false, int ApplyTo = 0)
        {
            foreach (CharFormat m in Marks())
            {
                if (m.List == null) m.ListLevel = 1;
                m.List = ListTemplate;
            }
        }

        /// <summary>
        /// This stub also ignores DefaultListBehavior, which Word uses to choose the list
        /// formatting applied.
        /// </summary>
        public void ApplyListTemplateWithLevel(ListTemplate ListTemplate, bool ContinuePreviousList = false, int ApplyTo = 0, int DefaultListBehavior = 0)
        {
            ApplyListTemplate(ListTemplate, ContinuePreviousList, ApplyTo);
        }
    }

    public class TablesOfContents : IEnumerable
    {
        private readonly Document doc;
        private readonly List<TableOfContents> list = new List<TableOfContents>();
        internal TablesOfContents(Document doc) { this.doc = doc; }

        public int Count { get { return list.Count; } }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }

        // The table takes paragraphs of its own where the range starts.
        public TableOfContents Add(Range Range, bool UseHeadingStyles = true, int UpperHeadingLevel = 1, int LowerHeadingLevel = 9,
            bool RightAlignPageNumbers = true, bool IncludePageNumbers = true, bool UseHyperlinks = false)
        {
            int at = Range.Start;
            if (at > 0 && doc.text[at - 1] != '\r') { doc.Replace(at, at, "\r"); at++; }
            TableOfContents toc = new TableOfContents(new Range(doc, at, at), UpperHeadingLevel, LowerHeadingLevel, IncludePageNumbers);
            list.Add(toc);
            toc.Update();
            return toc;
        }
    }

    // A line per paragraph in the styles Heading 1 to 3 within the levels: its text, a tab, its page.
    public class TableOfContents
    {
        private readonly int upper, lower;
        private readonly bool pages;

        internal TableOfContents(Range range, int upper, int lower, bool pages)
        {
            Range = range;
            this.upper = upper;
            this.lower = lower;
            this.pages = pages;
        }

        public Range Range { get; private set; }

        public void Update()
        {
            Story doc = Range.story;
            List<string> lines = new List<string>();
            List<int> levels = new List<int>();
            foreach (Paragraph p in doc.Paragraphs)
            {
                Range r = p.Range;
                string style = doc.formats[r.End - 1].Style;
                int level = style.StartsWith("Heading ") ? style[8] - '0' : 0;
                if (level < upper || level > lower || r.Start >= Range.Start && r.End <= Range.End) continue;
                // Every entry gets page 1 here, where Word gives the page the heading falls on.
                lines.Add(r.Text.TrimEnd('\r') + (pages ? "\t1" : ""));
                levels.Add(level);
            }
            if (lines.Count == 0) { lines.Add("No table of contents entries found."); levels.Add(1); }
            Range.Text = string.Concat(lines.Select(l => l + "\r"));
            int mark = Range.Start - 1;
            foreach (int level in levels)
            {
                mark = doc.text.ToString().IndexOf('\r', mark + 1);
                doc.formats[mark].Style = "TOC " + level;
            }
        }
    }
}
