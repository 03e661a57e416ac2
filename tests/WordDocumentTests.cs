/*
 * Drives the Word ribbon's document commands through a hosted test double and checks the document
 * state that results. Each test builds a Host with Hosted.Word from paragraph strings, sets a
 * selection or cursor with Application.Select, clicks or picks ribbon ids, and reads back
 * paragraph text, fonts, reading order and shown messages. Settings is static and outlives each
 * host, so the tests that change the page font or write the capitals file set the font index back
 * to 0 or delete the file at the end.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AdlamOffice;
using OfficeStandIn;
using Xunit;
using static AdlamOffice.Tests.AdlamTextTests;

namespace AdlamOffice.Tests
{
    // The Word ribbon's document jobs: page numbers, lists, contents, defaults, capitals.
    public class WordDocumentTests
    {
        [Fact]
        public void PageNumbersStandInFooterHeaderAndAtTheCursorInAdlamDigits()
        {
            // Pins the page font so Settings.PageFonts[0] is the font the footer number is
            // expected to carry, whatever an earlier test left behind.
            Settings.PageFontIndex = 0;
            using (Host h = Hosted.Word("text here"))
            {
                OfficeStandIn.Word.Section section = h.Doc().Sections[0];
                h.Click("pageNumFooter");
                Assert.Equal(Digit(1) + "\r", section.Footers.Item(1).Range.Text);
                Assert.Equal(Settings.PageFonts[0], section.Footers.Item(1).Range.Characters.First.Font.NameBi);
                Assert.Equal(0, section.Footers.Item(1).Range.ParagraphFormat.ReadingOrder);
                // The X-of-Y footer replaces the plain number rather than being added to it:
                // afterwards the footer holds only the "1 / 1" form.
                h.Click("pageXofYFooter");
                Assert.Equal(Digit(1) + " / " + Digit(1) + "\r", section.Footers.Item(1).Range.Text);
                h.Click("pageNumHeader");
                Assert.Equal(Digit(1) + "\r", section.Headers.Item(1).Range.Text);
                // The bar marks the cursor right after "text", so the number goes in at that point
                // with no space before it, giving "text" + digit + " here".
                h.Application.Select("text|");
                h.Click("pageNumHere");
                Assert.Equal("text" + Digit(1) + " here", h.Paragraph(1));
            }
        }

        [Fact]
        public void PageFontGoesToPageNumberFieldsAndTypedListNumbers()
        {
            Settings.PageFontIndex = 0;
            using (Host h = Hosted.Word("one", "two"))
            {
                h.Click("pageNumFooter");
                h.Application.Select("one...two");
                h.Click("listDot");
                // Picking font 1 restyles both the footer number made earlier and the typed number
                // at the start of the first list paragraph.
                h.Pick("pageFont", 1);
                Assert.Equal(Settings.PageFonts[1], h.Doc().Sections[0].Footers.Item(1).Range.Characters.First.Font.NameBi);
                Assert.Equal(Settings.PageFonts[1], h.Doc().Range(0, 3).Font.Name);
            }
            // The pick is still in Settings after the host is gone; resetting it keeps later tests
            // on font 0.
            Assert.Equal(1, Settings.PageFontIndex);
            Settings.PageFontIndex = 0;
        }

        [Fact]
        public void TypedListsNumberRenumberAndRemove()
        {
            // The em space separates each typed number from its item text.
            string em = "\u2003";
            using (Host h = Hosted.Word("intro", "alpha", "beta", "", "gamma", "end"))
            {
                h.Application.Select("alpha...gamma");
                h.Click("listDot");
                // Paragraphs 2 to 5 are read back; the empty paragraph gets no number and the
                // count runs across it, so gamma is 3.
                Assert.Equal(new[] { Digit(1) + "." + em + "alpha", Digit(2) + "." + em + "beta", "", Digit(3) + "." + em + "gamma" },
                    Enumerable.Range(2, 4).Select(h.Paragraph));
                Assert.Equal(0, h.Doc().Paragraphs.Item(2).Range.ParagraphFormat.ReadingOrder);
                h.Application.Select("beta");
                // Taking beta out of the list breaks the run, so gamma starts again at 1.
                h.Click("listNone");
                Assert.Equal("beta", h.Paragraph(3));
                Assert.Equal(Digit(1) + "." + em + "gamma", h.Paragraph(5));

                h.Application.Select("alpha...beta");
                h.Click("listParen");
                // After switching alpha and beta to the paren style and renumbering, the count
                // runs on across the change of style: 1), 2), then gamma 3.
                h.Click("renumber");
                Assert.Equal(new[] { Digit(1) + ")", Digit(2) + ")", Digit(3) + "." }, new[] { 2, 3, 5 }.Select(i => h.Paragraph(i).Substring(0, 3)));
                h.Application.Select("beta");
                // Indenting makes beta a sub-item numbered 1.1) under alpha, and gamma moves up to
                // 2.
                h.Click("indent");
                Assert.Equal(Digit(1) + "." + Digit(1) + ")" + em + "beta", h.Paragraph(3));
                Assert.StartsWith(Digit(2) + ".", h.Paragraph(5));
                h.Click("outdent");
                Assert.Equal(Digit(2) + ")" + em + "beta", h.Paragraph(3));
                h.Application.Select("alpha...gamma");
                // Running listMulti over the whole range leaves gamma numbered 3.
                h.Click("listMulti");
                Assert.Equal(Digit(3) + "." + em + "gamma", h.Paragraph(5));
            }
        }

        [Fact]
        public void TableOfContentsIsInsertedOnceInAdlamDigitsOrReportedEmpty()
        {
            Settings.Font = "Noto Sans Adlam";
            // The "#1" and "#2" paragraphs become the entries "Intro" and "Part"; "body" is not
            // listed.
            using (Host h = Hosted.Word("#1 Intro", "body", "#2 Part"))
            {
                h.Application.Select("|body");
                h.Click("toc");
                // A second click still leaves a single contents block: two entry paragraphs, each
                // on page 1, then body pushed down to paragraph 4, and no message shown.
                h.Click("toc");
                Assert.Equal("Intro\t" + Digit(1), h.Paragraph(2));
                Assert.Equal("Part\t" + Digit(1), h.Paragraph(3));
                Assert.Equal("body", h.Paragraph(4));
                Assert.Equal(0, h.Doc().Paragraphs.Item(2).Range.ParagraphFormat.ReadingOrder);
                Assert.Equal("Noto Sans Adlam", h.Doc().Paragraphs.Item(3).Range.Font.NameBi);
                Assert.Empty(h.Messages);
            }
            // With no heading paragraphs the command inserts nothing and shows only the tocEmpty
            // label.
            using (Host h = Hosted.Word("no headings"))
            {
                h.Click("toc");
                Assert.Equal(Labels.Get("tocEmpty"), h.Messages.Single());
            }
        }

        [Fact]
        public void MakeDefaultAsksThenPutsFontAndDirectionIntoTheNormalTemplate()
        {
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Word("x"))
            {
                OfficeStandIn.Word.Application word = (OfficeStandIn.Word.Application)h.Application;
                // The queued No turns the confirmation down, so the Normal template keeps Calibri
                // after the first click.
                h.Answer(DialogResult.No);
                h.Click("makeDefault");
                Assert.Equal("Calibri", word.NormalTemplate.OpenAsDocument().Styles.Item(-1).Font.Name);
                // The second click has no queued No and writes the font, reading order and section
                // direction; one message is counted for each click, two in all.
                h.Click("makeDefault");
                Assert.Equal(2, h.Messages.Count);
                OfficeStandIn.Word.Document normal = word.NormalTemplate.OpenAsDocument();
                Assert.Equal("Noto Sans Adlam", normal.Styles.Item(-1).Font.NameBi);
                Assert.Equal(0, normal.Styles.Item(-1).ParagraphFormat.ReadingOrder);
                Assert.Equal(0, normal.Sections[0].PageSetup.SectionDirection);
            }
        }

        [Fact]
        public void AddCapitalKeepsTheSelectedWordAndCapitalizesIt()
        {
            string word = Small(20) + Small(21) + Small(22);
            // The same word appears twice so the test can show that only the selected copy is
            // changed.
            using (Host h = Hosted.Word(word + " " + word, "two words"))
            {
                // A selection of two words is refused with the selectWord message.
                h.Application.Select("two words");
                h.Click("addCapital");
                // Adding the word at offset 1 reports capitalAdded, and adding it again reports
                // capitalKnown rather than adding it twice.
                h.Application.Select("@1");
                h.Click("addCapital");
                h.Application.Select("@1");
                h.Click("addCapital");
                string fixedWord = Cap(20) + Small(21) + Small(22);
                Assert.Equal(new[] { Labels.Get("selectWord"), string.Format(Labels.Get("capitalAdded"), fixedWord),
                    string.Format(Labels.Get("capitalKnown"), fixedWord) }, h.Messages);
                Assert.Equal(fixedWord + " " + word, h.Paragraph(1));
            }
            // The word is kept in lower case in custom-capitals.txt under the install folder;
            // deleting it stops it from carrying into later runs.
            string kept = Path.Combine(Settings.InstallFolder, "custom-capitals.txt");
            Assert.Contains(AdlamText.Lower(word), File.ReadAllLines(kept));
            File.Delete(kept);
        }
    }
}
