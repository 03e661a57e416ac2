/*
 * Drives the add-in inside a hosted PowerPoint, where each string given to Hosted.PowerPoint
 * becomes a slide whose first shape holds paragraphs split at '|', and h.Text(n) reads that
 * shape's text. Tests select text through Application.Select, act through ribbon ids and keys, and
 * read back text, fonts and paragraph direction. Settings are static and outlive a test, so tests
 * that turn a mode or toggle on turn it off at the end.
 */
using System.Linq;
using AdlamOffice;
using OfficeStandIn;
using OfficeStandIn.PowerPoint;
using Xunit;
using static AdlamOffice.Tests.AdlamTextTests;

namespace AdlamOffice.Tests
{
    // The PowerPoint ribbon's jobs and typing, through Connect hosted in the stand-in PowerPoint.
    public class PowerPointTests
    {
        /// <summary>
        /// The separator expected after each list number the add-in writes.
        /// </summary>
        const string Em = "\u2003";

        /// <summary>
        /// The tests read 2 after rtlPara and 1 after ltrPara.
        /// </summary>
        private static int Direction(Host h, int slide, int paragraph)
        {
            // Paragraphs is called with a start and a count through dynamic, taking one paragraph.
            return ((dynamic)h.Text(slide)).Paragraphs(paragraph, 1).ParagraphFormat.TextDirection;
        }

        [Fact]
        public void LoadGivesThePowerPointRibbonWithSlideNumbersAndNoLegacyToggle()
        {
            using (Host h = Hosted.PowerPoint("x"))
            {
                Assert.Contains("slideNum", h.Ids);
                // The legacy toggle and page numbers are not offered on the PowerPoint ribbon.
                Assert.DoesNotContain("legacy", h.Ids);
                Assert.DoesNotContain("pageNum", h.Ids);
                h.AssertEveryIdLabelled();
            }
        }

        [Fact]
        public void ModeOnTurnsEveryTextNowAndNewPresentationsAndTheEditedShapeLater()
        {
            // Mode starts off so that the click turns it on.
            Settings.PowerPointMode = false;
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.PowerPoint("a|b"))
            {
                Presentation show = h.Show();
                // A group and a table are added so the mode has to reach text nested in group
                // items and table cells, as well as master and layout shapes.
                show.Slides[1].Shapes.Add(Shape.NewGroup("G", Shape.NewTextBox("In group", "g")));
                show.Slides[1].Shapes.Add(Shape.NewTable("T", new[,] { { "c" } }));
                h.Click("mode");
                TextRange2[] texts = { h.Text(1), show.Slides[1].Shapes[2].GroupItems.Item(1).TextFrame2.TextRange,
                    show.Slides[1].Shapes[3].Table.Cell(1, 1).Shape.TextFrame2.TextRange,
                    show.SlideMaster.Shapes[1].TextFrame2.TextRange, show.SlideMaster.CustomLayouts[0].Shapes[1].TextFrame2.TextRange };
                Assert.All(texts, t => Assert.Equal(2, t.ParagraphFormat.TextDirection));
                Assert.All(texts, t => Assert.Equal("Noto Sans Adlam", t.Font.NameComplexScript));

                // A shape added after mode is on is selected, so it counts as the shape being
                // edited.
                show.Slides[1].Shapes.Add(Shape.NewTextBox("New", "edited"));
                h.Application.Select("edited|");
                h.Application.Open("Show2.pptx", new[] { "later" });
                // After another presentation opens and Pump has run, the edited shape is turned
                // too, and the first text keeps its direction.
                h.Pump(2300);
                Assert.Equal(2, show.Slides[1].Shapes[4].TextFrame2.TextRange.ParagraphFormat.TextDirection);
                Assert.Equal(2, h.Text(1).ParagraphFormat.TextDirection);
            }
            Settings.PowerPointMode = false;
        }

        [Fact]
        public void FontBoxAppliesTheFontToOpenPresentationsInMode()
        {
            // The font box applies its font to open presentations only when mode is on.
            Settings.PowerPointMode = true;
            using (Host h = Hosted.PowerPoint("a"))
            {
                h.Enter("font", "DejaVu Sans");
                Assert.Equal("DejaVu Sans", h.Text(1).Font.Name);
            }
            // Both the mode and the typed font were saved, so both are reset.
            Settings.PowerPointMode = false;
            Settings.Font = "Noto Sans Adlam";
        }

        [Fact]
        public void DirectionButtonsTurnTheSelectedParagraphs()
        {
            using (Host h = Hosted.PowerPoint("a|b"))
            {
                h.Application.Select("b");
                h.Click("rtlPara");
                // Only the selected second paragraph turns; the first stays left to right.
                Assert.Equal(new[] { 1, 2 }, new[] { Direction(h, 1, 1), Direction(h, 1, 2) });
                h.Click("ltrPara");
                Assert.Equal(1, Direction(h, 1, 2));
            }
        }

        [Fact]
        public void CaseButtonsChangeTheSelectedTextRunByRun()
        {
            using (Host h = Hosted.PowerPoint("ab cd. " + Small(Nun) + Small(Daali) + Small(2)))
            {
                // The first two characters get their own font, so the case change must keep each
                // run's formatting.
                h.Text(1).Characters(1, 2).Font.Name = "Bold Face";
                h.Application.Select("ab...cd");
                h.Click("upper");
                Assert.Equal("AB CD. ", h.Text(1).Text.Substring(0, 7));
                Assert.Equal("Bold Face", h.Text(1).Characters(1, 2).Font.Name);
                // Characters 3 to 5 keep the default font, so the upper-casing did not merge them
                // into the first run.
                Assert.Equal("Calibri", h.Text(1).Characters(3, 3).Font.Name);
                // "ab cd. " is 7 units and the three ADLaM letters are 6 more, so 0 to 13 spans
                // the whole text.
                h.Application.Select("@0-13");
                h.Click("sentence");
                // The Nun word after ". " opens a sentence, so Nun and Daali are both capitalized.
                Assert.Equal("Ab cd. " + Cap(Nun) + Cap(Daali) + Small(2), h.Text(1).Text);
                h.Click("lower");
                h.Click("capWords");
                // Even after lowering, capWords gives the Nun word its paired capitals.
                Assert.Equal("Ab Cd. " + Cap(Nun) + Cap(Daali) + Small(2), h.Text(1).Text);
            }
        }

        [Fact]
        public void DigitButtonsConvertTheSelectionOrEveryText()
        {
            using (Host h = Hosted.PowerPoint("a 12", "b 30"))
            {
                // With nothing selected, every text is converted, including the second slide's.
                h.Click("toAdlam");
                Assert.Equal("b " + Digit(3) + Digit(0), h.Text(2).Text);
                h.Application.Select(Digit(1) + Digit(2));
                h.Click("toLatin");
                // Only the selected digits go back to Latin; slide 2 keeps its ADLaM digits.
                Assert.Equal(new[] { "a 12", "b " + Digit(3) + Digit(0) }, new[] { h.Text(1).Text, h.Text(2).Text });
            }
        }

        [Fact]
        public void SlideNumbersAreShownAndStyledOnceOnSlidesMasterAndLayout()
        {
            // Index 0 makes DigitFonts[0] the expected font.
            Settings.PageFontIndex = 0;
            using (Host h = Hosted.PowerPoint("a", "b"))
            {
                h.Click("slideNum");
                // Two clicks still leave a single number shape on each slide, checked as
                // Shapes[2].
                h.Click("slideNum");
                Presentation show = h.Show();
                Assert.Equal("\u202E2", show.Slides[2].Shapes[2].TextFrame2.TextRange.Text);
                Assert.Equal(Settings.DigitFonts[0], show.Slides[1].Shapes[2].TextFrame2.TextRange.Font.Name);
                Assert.Equal(2, show.Slides[1].Shapes[2].TextFrame2.TextRange.ParagraphFormat.TextDirection);
                // The master and its layout carry the same number text, not a fixed slide number.
                Assert.Equal("\u202E\u2039#\u203A", show.SlideMaster.Shapes[1].TextFrame2.TextRange.Text);
                Assert.Equal("\u202E\u2039#\u203A", show.SlideMaster.CustomLayouts[0].Shapes[1].TextFrame2.TextRange.Text);
            }
        }

        [Fact]
        public void PageFontGoesToSlideNumbersAndTypedListNumbers()
        {
            Settings.PageFontIndex = 0;
            using (Host h = Hosted.PowerPoint("a|b"))
            {
                h.Click("slideNum");
                // The list is numbered here so its typed numbers exist when the page font is
                // picked.
                h.Application.Select("a...b");
                h.Click("listDot");
                h.Pick("pageFont", 2);
                Assert.Equal(Settings.DigitFonts[2], h.Show().SlideMaster.Shapes[1].TextFrame2.TextRange.Font.Name);
                // Characters(1, 3) covers Digit(1), which is two units, plus the ".", so the whole
                // list number carries the picked font.
                Assert.Equal(Settings.PageFonts[2], h.Text(1).Characters(1, 3).Font.Name);
            }
            Settings.PageFontIndex = 0;
        }

        [Fact]
        public void NumberedListsNumberRenumberAndRemove()
        {
            using (Host h = Hosted.PowerPoint("a|b||c"))
            {
                h.Application.Select("a...c");
                h.Click("listParen");
                // The empty paragraph between b and c gets no number and does not break the count:
                // c is 3.
                Assert.Equal(Digit(1) + ")" + Em + "a\r" + Digit(2) + ")" + Em + "b\r\r" + Digit(3) + ")" + Em + "c", h.Text(1).Text);
                h.Application.Select("b");
                h.Click("listNone");
                // Once b is unnumbered, c restarts at 1, so a paragraph with text and no number
                // ends the list where an empty one did not.
                Assert.Equal(Digit(1) + ")" + Em + "a\rb\r\r" + Digit(1) + ")" + Em + "c", h.Text(1).Text);
                Assert.Equal(0, ((dynamic)h.Text(1)).Paragraphs(2, 1).ParagraphFormat.Bullet.Visible);
                h.Application.Select("b");
                h.Click("listDot");
                h.Click("renumber");
                // Renumbering keeps each item's own mark, "." for b and ")" for the others, and
                // counts 1, 2, 3 again.
                Assert.Equal(Digit(1) + ")" + Em + "a\r" + Digit(2) + "." + Em + "b\r\r" + Digit(3) + ")" + Em + "c", h.Text(1).Text);
            }
        }

        [Fact]
        public void AddCapitalKeepsOneSelectedWord()
        {
            string word = Small(23) + Small(24);
            using (Host h = Hosted.PowerPoint(word + " two words"))
            {
                // A two-word selection is refused with the selectWord message.
                h.Application.Select("two words");
                h.Click("addCapital");
                h.Application.Select(word);
                h.Click("addCapital");
                // The word is stored with its first letter capitalized, Cap(23)+Small(24), as the
                // second message shows.
                Assert.Equal(new[] { Labels.Get("selectWord"), string.Format(Labels.Get("capitalAdded"), Cap(23) + Small(24)) }, h.Messages);
            }
            Assert.Contains(word, AdlamText.ProperNouns);
            // Deleting this file after the test keeps the added word out of later runs.
            System.IO.File.Delete(System.IO.Path.Combine(Settings.InstallFolder, "custom-capitals.txt"));
        }

        [Fact]
        public void FixDisplayTurnsAdlamParagraphsOfTheWholePresentation()
        {
            Settings.Font = "Noto Sans Adlam";
            // Slide 1 holds a Latin paragraph and an ADLaM one, and slide 2 holds mixed text with
            // an ADLaM letter.
            using (Host h = Hosted.PowerPoint("latin|" + Cap(1), "x " + Small(2)))
            {
                h.Click("fix");
                // Only paragraphs holding ADLaM are turned right to left, on every slide.
                Assert.Equal(new[] { 1, 2, 2 }, new[] { Direction(h, 1, 1), Direction(h, 1, 2), Direction(h, 2, 1) });
                Assert.Equal("Noto Sans Adlam", h.Text(2).Font.Name);
            }
        }

        [Fact]
        public void HelpShowsThePowerPointHelp()
        {
            Settings.Language = "en";
            using (Host h = Hosted.PowerPoint("x"))
            {
                h.Click("help");
                Assert.Equal(Labels.Get("helpPowerPoint"), h.Messages.Single());
            }
        }

        [Fact]
        public void TypingPostsDigitsFixesWordsAndContinuesLists()
        {
            // Mode, numpad digits and auto-capital are all on, so one typing run tests each of
            // them.
            Settings.PowerPointMode = true;
            Settings.NumpadAdlam = true;
            Settings.AutoCapital = true;
            using (Host h = Hosted.PowerPoint(Digit(1) + "." + Em + "x|end"))
            {
                // The caret sits at the end of the first item's text.
                h.Application.Select("x|");
                h.Key("Num5");
                h.Type(" adlam. " + Small(2) + " ");
                // Num5 types Digit(5), "adlam" becomes "ADLaM", and Small(2) after ". " is
                // capitalized.
                Assert.Equal(Digit(1) + "." + Em + "x" + Digit(5) + " ADLaM. " + Cap(2) + " \rend", h.Text(1).Text);
                h.Key("Enter");
                h.Type("y");
                // Enter continues the list with the next number and the same mark and separator.
                Assert.StartsWith(Digit(2) + "." + Em + "y\r", ((string)((dynamic)h.Text(1)).Paragraphs(2, 1).Text));
                h.Key("Enter");
                h.Key("Enter");
                // Enter on the new empty item removes its number, leaving an empty paragraph
                // before "end".
                Assert.Equal("\rend", ((string)((dynamic)h.Text(1)).Paragraphs(3, 2).Text));
            }
            Settings.PowerPointMode = false;
            Settings.NumpadAdlam = false;
            Settings.AutoCapital = false;
        }
    }
}
