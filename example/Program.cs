// The start: hosts the ADLaM add-in in the stand-in Office, opens an input file, runs the
// actions in order, then prints the message boxes shown, the ribbon's labels and the content.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AdlamOffice;
using OfficeStandIn;

static class Program
{
    /// <summary>
    /// Printed to standard error, with exit code 2, when fewer than two arguments are given or the
    /// first is not word, excel or powerpoint.
    /// </summary>
    const string Usage = "Example.exe word|excel|powerpoint INPUT-FILE ACTION...\n" +
        "  actions: a control id (click or toggle), id=N (dropdown item), font=NAME, select=SPEC,\n" +
        "  type=TEXT, key=Enter|Tab|Shift+Tab|Num0..Num9, open=FILE, wait=MS, answer=No";

    static int Main(string[] args)
    {
        // UTF-8 without a byte-order mark, so ADLaM characters can be written to the console with
        // no mark before the first line.
        Console.OutputEncoding = new UTF8Encoding(false);
        if (args.Length < 2) { Console.Error.WriteLine(Usage); return 2; }
        IHostApplication app;
        string ribbon;
        switch (args[0])
        {
            case "word": app = new OfficeStandIn.Word.Application(); ribbon = "Microsoft.Word.Document"; break;
            case "powerpoint": app = new OfficeStandIn.PowerPoint.Application(); ribbon = "Microsoft.PowerPoint.Presentation"; break;
            case "excel": app = new OfficeStandIn.Excel.Application(); ribbon = "Microsoft.Excel.Workbook"; break;
            default: Console.Error.WriteLine(Usage); return 2;
        }
        // The input is opened before the add-in loads, so a document already exists when
        // OnConnection and onLoad run.
        Open(app, args[1]);
        using (Host host = new Host(app))
        {
            host.Load(new Connect(), ribbon);
            // Actions run in command-line order; an unknown one throws out of Main once the host
            // has been disposed.
            foreach (string action in args.Skip(2)) Do(host, action);
            // 50 ms more of the message loop lets timers fire and posted characters be typed
            // before anything is printed.
            host.Pump(50);
            foreach (string m in host.Messages) Console.WriteLine("message: " + m);
            Console.WriteLine("ribbon: " + string.Join(" | ", host.Labels.Select(l => l.Key + "=" + l.Value)));
            Console.Write(app.Print());
        }
        return 0;
    }

    static void Open(IHostApplication app, string path)
    {
        app.Open(Path.GetFullPath(path), File.ReadAllLines(path, Encoding.UTF8));
    }

    static void Do(Host host, string action)
    {
        int eq = action.IndexOf('=');
        // Only the first '=' splits, so "type=a=b" types "a=b"; with no '=' the value stays null.
        string name = eq < 0 ? action : action.Substring(0, eq), value = eq < 0 ? null : action.Substring(eq + 1);
        int n;
        switch (name)
        {
            case "font": host.Enter("font", value); break;
            case "select": host.Application.Select(value); break;
            case "type": host.Type(value); if (host.Application is OfficeStandIn.Excel.Application) host.Key("Enter"); break;   // an entry ends with Enter
            case "key": host.Key(value); break;
            case "open": Open(host.Application, value); break;
            case "wait": host.Pump(int.Parse(value)); break;
            // Enum.Parse is case-sensitive, so the name must match a DialogResult member such as
            // No; the answer is queued for the next message box.
            case "answer": host.Answer((DialogResult)Enum.Parse(typeof(DialogResult), value)); break;
            // A bare name clicks; name=N picks item N, so "x=2" calls onAction with "item2" and 2;
            // any other value throws.
            default:
                if (value == null) host.Click(name);
                else if (int.TryParse(value, out n)) host.Pick(name, n);
                else throw new ArgumentException("Unknown action " + action);
                break;
        }
    }
}
