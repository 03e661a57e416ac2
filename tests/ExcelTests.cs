/*
 * Drives the add-in inside a hosted Excel through ribbon ids, typed keys and direct cell writes,
 * then reads cells back with Host.Cell, which selects the address before reading Value2. Each test
 * builds its workbook from tab-split rows through Hosted.Excel and disposes the Host at the end of
 * its using block. Settings are static and outlive a test, so tests that turn a mode or toggle on
 * set it back afterwards. ADLaM text values are compared with Same.
 */
using System.Collections.Generic;
using System.Linq;
using AdlamOffice;
using OfficeStandIn;
using Xunit;
using static AdlamOffice.Tests.AdlamTextTests;
using Excel = OfficeStandIn.Excel;

namespace AdlamOffice.Tests
{
    // The Excel ribbon's jobs and conversion on entry, through Connect hosted in the stand-in Excel.
    public class ExcelTests
    {
        /// <summary>
        /// The reading-order value expected on the Normal style, on selected cells and as the
        /// default sheet direction.
        /// </summary>
        const int Rtl = -5004;
        // Values compared by Equals: xunit compares two strings as objects by CompareTo, which
        // under Mono takes ADLaM letters of a case for the same.
        static readonly IEqualityComparer<object> Same = EqualityComparer<object>.Default;

        /// <summary>
        /// Host keeps the application under its general type, so Excel members such as Workbooks
        /// and Selection need this cast.
        /// </summary>
        private static Excel.Application App(Host h) { return (Excel.Application)h.Application; }

        [Fact]
        public void LoadGivesTheExcelRibbonWithConversionAndFunctionHelp()
        {
            using (Host h = Hosted.Excel("x"))
            {
                Assert.Contains("convertEntry", h.Ids);
                Assert.Contains("fnHelp", h.Ids);
                // addCapital and numpad are offered by the other hosts' ribbons, not by Excel's.
                Assert.DoesNotContain("addCapital", h.Ids);
                Assert.DoesNotContain("numpad", h.Ids);
                h.AssertEveryIdLabelled();
            }
        }

        [Fact]
        public void ModeOnTurnsWorkbooksAndNewSheetsRightToLeftNowAndLater()
        {
            // Mode starts off so that the click below turns it on; the font set here is the one
            // expected on the Normal style.
            Settings.ExcelMode = false;
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Excel("a"))
            {
                Excel.Workbook book = App(h).Workbooks.Cast<Excel.Workbook>().Single();
                h.Click("mode");
                Assert.Equal("Noto Sans Adlam", book.Styles.Item("Normal").Font.Name);
                Assert.Equal(Rtl, book.Styles.Item("Normal").ReadingOrder);
                Assert.True(App(h).ActiveSheet.DisplayRightToLeft);
                Assert.Equal(Rtl, App(h).DefaultSheetDirection);
                // A workbook opened after mode is on is checked only after Pump has run the host's
                // pending work.
                h.Application.Open("Book2.xlsx", new[] { "b" });
                h.Pump(2300);
                Assert.Equal("Noto Sans Adlam", App(h).Workbooks.Cast<Excel.Workbook>().Last().Styles.Item("Normal").Font.Name);
            }
            // Mode is saved by the click, so it is reset for the tests that follow.
            Settings.ExcelMode = false;
        }

        [Fact]
        public void FontBoxAppliesTheFontToOpenWorkbooksInMode()
        {
            // The font box re-fonts open workbooks only in mode, so mode is turned on first.
            Settings.ExcelMode = true;
            using (Host h = Hosted.Excel("a"))
            {
                h.Enter("font", "DejaVu Sans");
                Assert.Equal("DejaVu Sans", App(h).Workbooks.Cast<Excel.Workbook>().Single().Styles.Item("Normal").Font.Name);
            }
            // The typed font was saved too, so both settings go back to the values the other tests
            // expect.
            Settings.ExcelMode = false;
            Settings.Font = "Noto Sans Adlam";
        }

        [Fact]
        public void DirectionButtonsTurnTheActiveSheet()
        {
            using (Host h = Hosted.Excel("a"))
            {
                // The direction buttons turn the sheet's display, not single cells.
                h.Click("rtlPara");
                Assert.True(App(h).ActiveSheet.DisplayRightToLeft);
                h.Click("ltrPara");
                Assert.False(App(h).ActiveSheet.DisplayRightToLeft);
            }
        }

        [Fact]
        public void CaseButtonsChangeSelectedTextCellsAndLeaveFormulas()
        {
            // Row 1 holds Latin words, a Nun+Daali word and a formula, so one selection tests both
            // scripts and formula skipping.
            using (Host h = Hosted.Excel("ab cd\t" + Small(Nun) + Small(Daali) + Small(2) + "\t=1+2"))
            {
                // The selection reaches far past the used cells.
                h.Application.Select("A1:E9");
                h.Click("upper");
                Assert.Equal("AB CD", h.Cell("A1"));
                h.Application.Select("A1:C1");
                h.Click("capWords");
                // capWords lowers "AB CD" back to "Ab Cd", and the Nun word gets its paired
                // capitals.
                Assert.Equal(new object[] { "Ab Cd", Cap(Nun) + Cap(Daali) + Small(2) }, new[] { h.Cell("A1"), h.Cell("B1") }, Same);
                h.Application.Select("C1");
                // After two case passes the formula is still there, so formula cells are skipped
                // rather than overwritten with their values.
                Assert.Equal("=1+2", App(h).Selection.Formula);
            }
        }

        [Fact]
        public void DigitButtonsTurnNumbersIntoAdlamTextAndBackSoTheySumAgain()
        {
            // Row 1 holds two numbers and an error value; row 2 holds a formula that sums them and
            // a text with a digit in it.
            using (Host h = Hosted.Excel("12.5\t30\t#N/A", "=A1+B1\tx 7"))
            {
                h.Application.Select("A1:C2");
                h.Click("toAdlam");
                // The numbers become ADLaM text, so A2's sum falls to 0, and only the digit inside
                // "x 7" changes.
                Assert.Equal(new object[] { Digit(1) + Digit(2) + "." + Digit(5), "x " + Digit(7), 0.0 },
                    new[] { h.Cell("A1"), h.Cell("B2"), h.Cell("A2") }, Same);
                h.Application.Select("C1");
                Assert.Equal("#N/A", App(h).Selection.Formula);   // an error cell is no number
                h.Application.Select("A1:B2");
                // Converting back restores real numbers, and A2 sums again: 12.5 + 30 = 42.5.
                h.Click("toLatin");
                Assert.Equal(new object[] { 12.5, "x 7", 42.5 }, new[] { h.Cell("A1"), h.Cell("B2"), h.Cell("A2") });
            }
        }

        [Fact]
        public void EntriesAreConvertedInModeButDatesFormulasAndLargeBlocksAreLeft()
        {
            // Mode, conversion on entry and auto-capital are all on, and the "." separator fixes
            // how expected decimals are written.
            Settings.ExcelMode = true;
            Settings.ExcelConvertOnEntry = true;
            Settings.AutoCapital = true;
            AdlamText.DecimalSeparator = ".";
            // B1, C1 and D1 are opened with the braced formats, and the expected results below
            // follow them.
            using (Host h = Hosted.Excel("\t{0.00}\t{dd/mm/yyyy}\t{0%}"))
            {
                h.Application.Select("A1");
                // After Enter the entry is converted: both sentence openers are capitalized and
                // "adlam" becomes "ADLaM".
                h.Type(Small(1) + ". " + Small(2) + " adlam\n");
                // The typed Enter moved the selection to A2, so this write lands there; the line
                // break starts a new sentence, so both lines are capitalized.
                App(h).Selection.Value2 = Small(3) + "\n" + Small(4);   // a cell of two lines
                Assert.Equal(Cap(3) + "\n" + Cap(4), h.Cell("A2"), Same);
                h.Application.Select("D1");
                h.Type("0.5\n");
                // In the percent cell, 0.5 is shown as 50, in ADLaM digits with "%".
                Assert.Equal(Digit(5) + Digit(0) + "%", h.Cell("D1"), Same);
                h.Application.Select("B1");
                // In the "0.00" column, 7 becomes "7.00" in ADLaM digits, while the formula below
                // it stays a formula and reads 5.
                h.Type("7\n=2+3\n");
                h.Application.Select("C1");
                // The date-formatted C1 keeps its number, while C2 below it is converted.
                h.Type("45000\n0.25\n");
                Assert.Equal(new object[] { Cap(1) + ". " + Cap(2) + " ADLaM", Digit(7) + "." + Digit(0) + Digit(0), 5.0, 45000.0, Digit(0) + "." + Digit(2) + Digit(5) },
                    new[] { h.Cell("A1"), h.Cell("B1"), h.Cell("B2"), h.Cell("C1"), h.Cell("C2") }, Same);
                // A block of 2001 cells is left unconverted, so D5 still holds the number 3.
                h.Application.Select("D1:D2001");
                App(h).Selection.Value2 = 3;
                Assert.Equal(3.0, h.Cell("D5"));
                // Events must still be on after the add-in's own writes.
                Assert.True(App(h).EnableEvents);
            }
            Settings.ExcelMode = false;
            Settings.ExcelConvertOnEntry = false;
            Settings.AutoCapital = false;
        }

        [Fact]
        public void FixDisplayGivesSelectedCellsTheFontAndTheSheetRightToLeft()
        {
            Settings.Font = "Noto Sans Adlam";
            using (Host h = Hosted.Excel("a\tb"))
            {
                // The fix covers the whole selection, and two of its cells are checked afterwards.
                h.Application.Select("A1:Z9");
                h.Click("fix");
                h.Application.Select("A1:B1");
                Assert.Equal("Noto Sans Adlam", App(h).Selection.Font.Name);
                Assert.Equal(Rtl, App(h).Selection.ReadingOrder);
                Assert.True(App(h).ActiveSheet.DisplayRightToLeft);
            }
        }

        [Fact]
        public void HelpAndFunctionHelpShowTheExcelHelp()
        {
            // The language is set so that Labels.Get returns the same text that the buttons show.
            Settings.Language = "en";
            using (Host h = Hosted.Excel("x"))
            {
                h.Click("help");
                h.Click("fnHelp");
                // Both buttons show the same Excel help.
                Assert.Equal(new[] { Labels.Get("helpExcel"), Labels.Get("helpExcel") }, h.Messages);
            }
        }

        [Fact]
        public void DisconnectUnhooksTheEvents()
        {
            Settings.ExcelMode = true;
            using (Host h = Hosted.Excel(""))
            {
                // After unloading, typing in mode no longer converts, so the add-in's hooks are
                // gone.
                h.Unload();
                h.Application.Select("A1");
                h.Type("adlam\n");
                Assert.Equal("adlam", h.Cell("A1"));
            }
            Settings.ExcelMode = false;
        }
    }
}
