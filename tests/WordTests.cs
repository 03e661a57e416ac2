using System.Linq;
using AdlamOffice;
using OfficeStandIn;
using Xunit;
using static AdlamOffice.Tests.AdlamTextTests;

namespace AdlamOffice.Tests
{
    // The Word ribbon's jobs, through Connect hosted in the stand-in Word.
    public class WordTests
    {
        [Fact]
        public void LoadGivesTheWordRibbonWithEveryIdLabelledAndFrenchKept()
        {
            // Starting in English makes the language list order and the French label check
            // predictable.
            Settings.Language = "en";
            using (Host h = Hosted.Word("x"))
            {
                Assert.Contains("makeDefault", h.Ids);
                Assert.Contains("legacy", h.Ids);
                // The Word ribbon carries makeDefault and legacy but not slideNum.
                Assert.DoesNotContain("slideNum", h.Ids);
                h.AssertEveryIdLabelled();
                Assert.Equal(new[] { "English", "Français" }, h.Items("lang"));
                // Picking item 1 relabels the ribbon in French at once, and the choice is saved as
                // "fr" in Settings, which is why the language is set back afterwards.
                h.Pick("lang", 1);
                Assert.Equal("Corriger l'affichage", h.Labels["fix"]);
            }
            Assert.Equal("fr", Settings.Language);
            Settings.Language = "en";
        }

        [Fact]
        public void ModeOnAppliesFontAndDirectionNowAndToDocumentsOpenedLater()
        {
            // Mode starts off so the first click turns it on.
            Settings.WordMode = false;
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Word("abc", "def"))
            {
                // A table is added so the click's effect on TableDirection can be checked along
                // with styles, content and page setup.
                h.Doc().Tables.Add(new OfficeStandIn.Word.Table());
                h.Click("mode");
                OfficeStandIn.Word.Document doc = h.Doc();
                Assert.True(Settings.WordMode);
                Assert.Equal("Noto Sans Adlam", doc.Styles.Item(-1).Font.Name);
                Assert.Equal(0, doc.Styles.Item(-1).ParagraphFormat.ReadingOrder);
                Assert.Equal(0, doc.Content.ParagraphFormat.ReadingOrder);
                Assert.Equal("Noto Sans Adlam", doc.Content.Font.NameBi);
                Assert.Equal(0, doc.Sections[0].PageSetup.SectionDirection);
                Assert.Equal(0, doc.Tables[0].TableDirection);

                // A document opened while mode is on gets the same reading order once Pump(2300)
                // has let the timed handling run.
                h.Application.Open("Doc2.docx", new[] { "later" });
                h.Pump(2300);
                Assert.Equal(0, h.Doc().Content.ParagraphFormat.ReadingOrder);

                // Turning mode off stops later documents being changed (Doc3 keeps 1), but it does
                // not undo the first document, which keeps 0.
                h.Click("mode");
                h.Application.Open("Doc3.docx", new[] { "off" });
                h.Pump(2300);
                Assert.Equal(1, h.Doc().Content.ParagraphFormat.ReadingOrder);
                Assert.Equal(0, doc.Content.ParagraphFormat.ReadingOrder);
            }
        }

        [Fact]
        public void FontBoxSetsKeepsAndAppliesTheFontAndWarnsOfAMissingOne()
        {
            Settings.WordMode = true;
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Word("abc"))
            {
                // A blank entry is ignored and the saved font stays as it was.
                h.Enter("font", " ");
                Assert.Equal("Noto Sans Adlam", Settings.Font);
                h.Enter("font", "DejaVu Sans");
                Assert.Empty(h.Messages);
                Assert.Equal("DejaVu Sans", h.Doc().Content.Font.NameBi);
                // An uninstalled font still gets applied to the Normal style and added to the box
                // items and Settings.Fonts, with exactly one warning message.
                h.Enter("font", "No Such Font");
                Assert.Equal("The font \"No Such Font\" is not installed on this computer.", h.Messages.Single());
                Assert.Equal("No Such Font", h.Doc().Styles.Item(-1).Font.Name);
                Assert.Contains("No Such Font", h.Items("font"));
            }
            Assert.Contains("No Such Font", Settings.Fonts);
            Settings.WordMode = false;
            Settings.Font = "Noto Sans Adlam";
        }

        [Fact]
        public void DirectionButtonsTurnTheSelectedParagraphs()
        {
            using (Host h = Hosted.Word("one", "two", "three"))
            {
                // Selecting only part of "two" is enough to turn its whole paragraph, changing its
                // value from 1 to 0 while the others stay at 1.
                h.Application.Select("wo");
                h.Click("rtlPara");
                Assert.Equal(new[] { 1, 0, 1 }, Directions(h));
                h.Application.Select("one");
                h.Click("rtlPara");
                h.Application.Select("two");
                h.Click("ltrPara");
                Assert.Equal(new[] { 0, 1, 1 }, Directions(h));
            }
        }

        /// <summary>
        /// Reading order of every paragraph, in document order.
        /// </summary>
        private static int[] Directions(Host h)
        {
            return h.Doc().Paragraphs.Cast<OfficeStandIn.Word.Paragraph>().Select(p => p.Range.ParagraphFormat.ReadingOrder).ToArray();
        }

        [Fact]
        public void CaseButtonsWorkOnTheSelectionOrTheWordAtTheCursor()
        {
            string adlam = Small(Nun) + Small(Daali) + Small(2);
            using (Host h = Hosted.Word("hello adlam " + adlam + " " + Cap(3) + Cap(4) + ". " + Cap(5) + Cap(6)))
            {
                h.Application.Select("hello adlam");
                h.Click("upper");
                Assert.StartsWith("HELLO ADLAM ", h.Paragraph(1));
                // With only a cursor before the Daali letter, capWords acts on the word around it,
                // and the result has Nun and Daali capitalized with the third letter left small.
                h.Application.Select("|" + Small(Daali));
                h.Click("capWords");
                Assert.Contains(" " + Cap(Nun) + Cap(Daali) + Small(2) + " ", h.Paragraph(1));
                h.Application.Select(Cap(3) + Cap(4) + ". " + Cap(5) + Cap(6));
                // Sentence case keeps the first letter of each sentence a capital and lowers the
                // rest of the selected text.
                h.Click("sentence");
                Assert.EndsWith(" " + Cap(3) + Small(4) + ". " + Cap(5) + Small(6), h.Paragraph(1));
                // "@0-length" selects the whole first paragraph by offsets.
                h.Application.Select("@0-" + h.Paragraph(1).Length);
                h.Click("lower");
                Assert.Equal("hello adlam " + adlam + " " + Small(3) + Small(4) + ". " + Small(5) + Small(6), h.Paragraph(1));
            }
        }

        [Fact]
        public void DigitButtonsConvertTheSelectionOrTheWholeDocument()
        {
            using (Host h = Hosted.Word("a 12", "b 30"))
            {
                // Only the selected "12" is converted; the second paragraph keeps its Latin
                // digits.
                h.Application.Select("12");
                h.Click("toAdlam");
                Assert.Equal(new[] { "a " + Digit(1) + Digit(2), "b 30" }, new[] { h.Paragraph(1), h.Paragraph(2) });
                // With an empty selection at offset 0, toAdlam converts the whole document, and
                // toLatin then turns every digit back, giving the original text.
                h.Application.Select("@0");
                h.Click("toAdlam");
                Assert.Equal("b " + Digit(3) + Digit(0), h.Paragraph(2));
                h.Click("toLatin");
                Assert.Equal("a 12\rb 30\r", h.Doc().Content.Text);
            }
        }

        [Fact]
        public void FixDisplayTurnsAdlamParagraphsAndAddsOneLegacyMark()
        {
            Settings.LegacyMode = false;
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Word("latin", Cap(1) + " x"))
            {
                // Only the paragraph holding Adlam text is turned (1, 0) and given the Adlam font,
                // and its text is left unchanged while legacy is off.
                h.Click("fix");
                Assert.Equal(new[] { 1, 0 }, Directions(h));
                Assert.Equal("Noto Sans Adlam", h.Doc().Paragraphs.Item(2).Range.Font.NameBi);
                Assert.Equal("Calibri", h.Doc().Paragraphs.Item(1).Range.Font.NameBi == "Arial" ? "Calibri" : "changed");
                Assert.Equal(Cap(1) + " x", h.Paragraph(2));
                // With legacy on, two fixes still add just one U+200F right-to-left mark to the
                // Adlam paragraph, and the Latin paragraph stays as it was.
                h.Click("legacy");
                h.Click("fix");
                h.Click("fix");
                Assert.Equal("\u200F" + Cap(1) + " x", h.Paragraph(2));
                Assert.Equal("latin", h.Paragraph(1));
            }
            Settings.LegacyMode = false;
        }

        [Fact]
        public void HelpShowsTheWordHelp()
        {
            Settings.Language = "en";
            using (Host h = Hosted.Word("x"))
            {
                h.Click("help");
                Assert.Equal(Labels.Get("helpWord"), h.Messages.Single());
            }
        }

        [Fact]
        public void DisconnectStopsTheHookAndTheTimer()
        {
            // Mode and numpad digits are on so that both the key hook and the timer are active
            // before unloading.
            Settings.WordMode = true;
            Settings.NumpadAdlam = true;
            using (Host h = Hosted.Word("x"))
            {
                // While loaded, Num5 puts an Adlam digit 5 in front of the x at the cursor.
                h.Key("Num5");
                Assert.Equal(Digit(5) + "x", h.Paragraph(1));
                // After unloading, Num6 goes in as a plain "6", and a document opened later keeps
                // reading order 1 after pumping, showing that neither the hook nor the timer acts
                // any more.
                h.Unload();
                h.Key("Num6");
                h.Application.Open("Doc2.docx", new[] { "later" });
                h.Pump(2300);
                Assert.Equal(Digit(5) + "6x", ((OfficeStandIn.Word.Application)h.Application).Documents.Item(1).Paragraphs.Item(1).Range.Text.TrimEnd('\r'));
                Assert.Equal(1, h.Doc().Content.ParagraphFormat.ReadingOrder);
            }
            // Both switches are set back off for later tests.
            Settings.WordMode = false;
            Settings.NumpadAdlam = false;
        }
    }
}
