using System.Linq;
using AdlamOffice;
using OfficeStandIn;
using Xunit;

// The add-in keeps its settings per user and hooks one keyboard: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdlamOffice.Tests
{
    // The add-in loaded in a stand-in application, as Office loads it.
    internal static class Hosted
    {
        internal static Host Word(params string[] paragraphs)
        {
            return Load(new OfficeStandIn.Word.Application(), "Doc1.docx", paragraphs, "Microsoft.Word.Document");
        }

        // One slide a string, its paragraphs split by '|'.
        internal static Host PowerPoint(params string[] slides)
        {
            return Load(new OfficeStandIn.PowerPoint.Application(), "Show1.pptx", slides, "Microsoft.PowerPoint.Presentation");
        }

        // One row a string, cells split by tabs.
        internal static Host Excel(params string[] rows)
        {
            return Load(new OfficeStandIn.Excel.Application(), "Book1.xlsx", rows, "Microsoft.Excel.Workbook");
        }

        /// <summary>
        /// This moves the selection to the address, so a test selects again after calling it.
        /// </summary>
        internal static object Cell(this Host host, string address)
        {
            OfficeStandIn.Excel.Application excel = (OfficeStandIn.Excel.Application)host.Application;
            excel.Select(address);
            return excel.Selection.Value2;
        }

        // Every control of the ribbon answers GetLabel with a label of its own.
        internal static void AssertEveryIdLabelled(this Host host)
        {
            // Each id needs one label. An empty label, or one that repeats its lower-case id,
            // fails.
            Assert.Equal(host.Ids.Count(), host.Labels.Count);
            Assert.DoesNotContain(host.Labels, l => l.Value.Length == 0 || l.Value == l.Key && char.IsLower(l.Key[0]));
        }

        private static Host Load(IHostApplication app, string name, string[] lines, string ribbon)
        {
            // The file is open before Connect loads, so the add-in meets it already open.
            app.Open(name, lines);
            Host host = new Host(app);
            host.Load(new Connect(), ribbon);
            return host;
        }

        internal static OfficeStandIn.PowerPoint.Presentation Show(this Host host)
        {
            return ((OfficeStandIn.PowerPoint.Application)host.Application).ActivePresentation;
        }

        // The text of a slide's first shape.
        internal static OfficeStandIn.PowerPoint.TextRange2 Text(this Host host, int slide)
        {
            // Slides and Shapes count from 1 here.
            return host.Show().Slides[slide].Shapes[1].TextFrame2.TextRange;
        }

        internal static OfficeStandIn.Word.Document Doc(this Host host)
        {
            return ((OfficeStandIn.Word.Application)host.Application).ActiveDocument;
        }

        internal static string Paragraph(this Host host, int i)
        {
            // Only the paragraph mark goes; a line break '\v' stays in the text.
            return host.Doc().Paragraphs.Item(i).Range.Text.TrimEnd('\r');
        }
    }
}
