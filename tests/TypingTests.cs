/*
 * Types into a hosted Word document through Host.Type and Host.Key, so each keystroke passes the
 * add-in's keyboard hook before it reaches the text. Paragraphs are read back with Host.Paragraph,
 * which drops the paragraph mark. The tests cover auto-capital, name fixes, numpad digits and
 * typed list continuation and nesting. Settings are static, so each test sets what it needs before
 * loading the host.
 */
using AdlamOffice;
using OfficeStandIn;
using Xunit;
using static AdlamOffice.Tests.AdlamTextTests;

namespace AdlamOffice.Tests
{
    // Typing in Word: each key goes through the add-in's keyboard hook first.
    public class TypingTests
    {
        [Fact]
        public void AutoCapitalCapitalizesSentenceOpenersOnceTheWordEnds()
        {
            Settings.AutoCapital = true;
            string em = "\u2003";
            using (Host h = Hosted.Word("", Digit(1) + "." + em))
            {
                // The Nun word ends at the space and gets its paired capitals, Small(3) after a
                // space stays small, and Small(4) after "! " is capitalized once the comma ends
                // it.
                h.Type(Small(Nun) + Small(Daali) + Small(2) + " " + Small(3) + "! " + Small(4) + ",");
                Assert.Equal(Cap(Nun) + Cap(Daali) + Small(2) + " " + Small(3) + "! " + Cap(4) + ",", h.Paragraph(1));
                h.Application.Select(em + "|");
                // Text right after a list number counts as a sentence start, so Small(5) is
                // capitalized.
                h.Type(Small(5) + " ");
                Assert.Equal(Digit(1) + "." + em + Cap(5) + " ", h.Paragraph(2));
                // The click turns auto-capital off and saves it, which is checked after the host
                // is disposed.
                h.Click("autoCap");
                h.Type(". " + Small(6) + " ");
                Assert.EndsWith(". " + Small(6) + " ", h.Paragraph(2));
            }
            Assert.False(Settings.AutoCapital);
        }

        [Fact]
        public void NamesArePutRightWhenTheWordEndsWhateverTheToggle()
        {
            Settings.AutoCapital = false;
            // The added word counts as a known name, so it gets its capital with auto-capital off.
            AdlamText.ProperNouns.Add(Small(7) + Small(8));
            using (Host h = Hosted.Word(""))
            {
                // The upper-cased form of NameAdlam is expected to become NameAdlam itself.
                h.Type("we write adlam and " + Small(7) + Small(8) + " " + AdlamText.Upper(AdlamText.NameAdlam) + ".");
                Assert.Equal("we write ADLaM and " + Cap(7) + Small(8) + " " + AdlamText.NameAdlam + ".", h.Paragraph(1));
            }
        }

        [Fact]
        public void NumpadTypesAdlamDigitsOnlyWithModeAndToggleOn()
        {
            Settings.WordMode = true;
            Settings.NumpadAdlam = false;
            using (Host h = Hosted.Word(""))
            {
                // The toggle is off, so Num1 types a Latin 1.
                h.Key("Num1");
                h.Click("numpad");
                h.Key("Num2");
                // With Ctrl or Alt held, the numpad keys add no character to the paragraph.
                h.Key("Ctrl+Num3");
                h.Key("Alt+Num4");
                // Mode goes off here, so Num5 types a Latin 5 again.
                h.Click("mode");
                h.Key("Num5");
                Assert.Equal("1" + Digit(2) + "5", h.Paragraph(1));
            }
            // The numpad click saved the toggle, so it is reset.
            Settings.NumpadAdlam = false;
        }

        [Fact]
        public void EnterContinuesATypedListAndEndsItOnAnEmptyItem()
        {
            string em = "\u2003";
            using (Host h = Hosted.Word(Digit(1) + ")" + em + "a", Digit(2) + ")" + em + "b"))
            {
                h.Application.Select("a|");
                // Enter inside the list inserts item 2 and renumbers the old item 2 as 3.
                h.Key("Enter");
                h.Type("n");
                Assert.Equal(new[] { Digit(2) + ")" + em + "n", Digit(3) + ")" + em + "b" }, new[] { h.Paragraph(2), h.Paragraph(3) });
                // Shift+Enter adds a line break inside the item instead of a new item.
                h.Key("Shift+Enter");
                Assert.Equal(Digit(2) + ")" + em + "n\v", h.Paragraph(2));
                h.Application.Select("b|");
                h.Key("Enter");
                // The second Enter lands on the new empty item, which is removed, leaving an empty
                // fourth paragraph and no fifth.
                h.Key("Enter");
                Assert.Equal("", h.Paragraph(4));
                Assert.Equal(4, h.Doc().Paragraphs.Count);
            }
        }

        [Fact]
        public void TabAtAnItemsStartChangesItsLevelElsewhereTypesATab()
        {
            string em = "\u2003";
            using (Host h = Hosted.Word(Digit(1) + "." + em + "a", Digit(2) + "." + em + "b", Digit(3) + "." + em + "c"))
            {
                // The caret sits at the start of item b's text, where Tab changes the level.
                h.Application.Select("|b");
                h.Key("Tab");
                // b is nested as 1.1 under item 1, and c moves up to 2.
                Assert.Equal(Digit(1) + "." + Digit(1) + "." + em + "b", h.Paragraph(2));
                Assert.Equal(Digit(2) + "." + em + "c", h.Paragraph(3));
                h.Key("Shift+Tab");
                Assert.Equal(Digit(2) + "." + em + "b", h.Paragraph(2));
                h.Application.Select("c|");
                h.Key("Tab");
                // At the end of an item's text, Tab types a tab character.
                Assert.Equal(Digit(3) + "." + em + "c\t", h.Paragraph(3));
            }
        }
    }
}
