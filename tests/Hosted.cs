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
            OfficeStandIn.Word.Application app = new OfficeStandIn.Word.Application();
            app.Open("Doc1.docx", paragraphs);
            Host host = new Host(app);
            host.Load(new Connect(), "Microsoft.Word.Document");
            return host;
        }

        internal static OfficeStandIn.Word.Document Doc(this Host host)
        {
            return ((OfficeStandIn.Word.Application)host.Application).ActiveDocument;
        }

        internal static string Paragraph(this Host host, int i)
        {
            return host.Doc().Paragraphs.Item(i).Range.Text.TrimEnd('\r');
        }
    }
}
