// Stand-in for the host's part of Office: it loads a COM add-in as Office does, builds the
// ribbon from the add-in's XML and calls its callbacks with an IRibbonControl, answers and
// records the message boxes the add-in shows, runs the WinForms message loop so the add-in's
// timers fire, and types keys through the user32 stand-in to the add-in's keyboard hook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace OfficeStandIn
{
    // What the host needs of an application: its name, the class of its editing window,
    // typing at its selection, picking a selection, opening input, and printing itself.
    public interface IHostApplication
    {
        string Name { get; }
        string WindowClass { get; }
        void TypeKey(string text);
        void Select(string spec);
        void Open(string fullName, string[] lines);
        string Print();
    }

    public static class Selecting
    {
        // @N or @N-M (UTF-16 positions), TEXT (its first occurrence), TEXT| (the cursor after it),
        // |TEXT (the cursor before it), FROM...TO (from one text to the end of the next).
        public static void Resolve(string text, string spec, out int start, out int end)
        {
            if (spec.StartsWith("@"))
            {
                string[] nums = spec.Substring(1).Split('-');
                start = int.Parse(nums[0]);
                end = nums.Length > 1 ? int.Parse(nums[1]) : start;
                return;
            }
            int dots = spec.IndexOf("...", StringComparison.Ordinal);
            if (dots > 0)
            {
                int e;
                Resolve(text, spec.Substring(0, dots), out start, out e);
                end = text.IndexOf(spec.Substring(dots + 3), start, StringComparison.Ordinal);
                if (end < 0) throw new ArgumentException("Not in the text: " + spec.Substring(dots + 3));
                end += spec.Length - dots - 3;
                return;
            }
            bool after = spec.EndsWith("|"), before = spec.StartsWith("|");
            string find = spec.Trim('|');
            start = text.IndexOf(find, StringComparison.Ordinal);
            if (start < 0) throw new ArgumentException("Not in the text: " + find);
            end = start + find.Length;
            if (after) start = end;
            if (before) end = start;
        }
    }

    public sealed class Host : IDisposable
    {
        [DllImport("user32.dll")] private static extern int StandInKey(int vk, int down);
        [DllImport("user32.dll")] private static extern void StandInHold(int vk, int down);
        [DllImport("user32.dll")] private static extern int StandInTakeChar();
        [DllImport("user32.dll")] private static extern void StandInFocusClass([MarshalAs(UnmanagedType.LPWStr)] string name);

        private readonly System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer();
        private readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        private readonly Dictionary<string, XElement> controls = new Dictionary<string, XElement>();
        private object addIn;

        public Host(IHostApplication application)
        {
            Application = application;
            boxes.Interval = 20;
            boxes.Tick += delegate { AnswerBoxes(); };
            boxes.Start();
        }

        public IHostApplication Application { get; private set; }
        public string Ribbon { get; private set; }
        public Dictionary<string, string> Labels { get; } = new Dictionary<string, string>();
        public List<string> Messages { get; } = new List<string>();
        public IEnumerable<string> Ids { get { return controls.Keys; } }

        // OnConnection(app, ext_cm_AfterStartup, null, ref custom), the ribbon, then OnLoad.
        public void Load(object addIn, string ribbonId)
        {
            this.addIn = addIn;
            Invoke("OnConnection", null, Application, 0, null, new object[0]);
            Ribbon = (string)Invoke("GetCustomUI", null, ribbonId);
            controls.Clear();
            if (Ribbon == null) return;
            XElement ui = XElement.Parse(Ribbon);
            foreach (XElement e in ui.Descendants())
            {
                string id = (string)e.Attribute("id") ?? (string)e.Attribute("idMso");
                if (id != null) controls[id] = e;
            }
            string onLoad = (string)ui.Attribute("onLoad");
            if (onLoad != null) Invoke(onLoad, null, new RibbonUI(this));
            ReadLabels();
        }

        public void Unload()
        {
            if (addIn == null) return;
            Invoke("OnDisconnection", null, 0, new object[0]);
            addIn = null;
        }

        public void Dispose()
        {
            Unload();
            boxes.Stop();
            boxes.Dispose();
        }

        // The next message box gets this answer instead of OK or Yes.
        public void Answer(DialogResult result) { answers.Enqueue(result); }

        // A button is clicked, a toggle flipped.
        public void Click(string id)
        {
            XElement e = Control(id);
            if (e.Name.LocalName == "toggleButton")
                Callback(e, "onAction", id, !(bool)Callback(e, "getPressed", id));
            else
                Callback(e, "onAction", id);
        }

        // Item N of a dropdown.
        public void Pick(string id, int index) { Callback(Control(id), "onAction", id, "item" + index, index); }

        public string[] Items(string id)
        {
            XElement e = Control(id);
            int n = (int)Callback(e, "getItemCount", id);
            return Enumerable.Range(0, n).Select(i => (string)Callback(e, "getItemLabel", id, i)).ToArray();
        }

        // Text entered in a combo box.
        public void Enter(string id, string text) { Callback(Control(id), "onChange", id, text); }

        // Runs the message loop for a while: timers fire, posted characters are typed.
        public void Pump(int ms)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            do
            {
                System.Windows.Forms.Application.DoEvents();
                TypePosted();
                Thread.Sleep(5);
            } while (DateTime.Now < until);
        }

        // Types text key by key, as a person at the keyboard would.
        public void Type(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                string ch = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? text.Substring(i++, 2) : text[i].ToString();
                int vk; bool shift;
                KeyFor(ch, out vk, out shift);
                Press(vk, shift, ch == "\n" ? "\r" : ch);
            }
        }

        // Enter, Tab, Num0 to Num9, after Shift+, Ctrl+ or Alt+ held down. Shift+Enter types
        // a line break; a key with Ctrl or Alt is a shortcut, which types nothing.
        public void Key(string name)
        {
            string[] prefixes = { "Shift+", "Ctrl+", "Alt+" };
            int[] held = { 0x10, 0x11, 0x12 };
            bool[] down = new bool[3];
            for (int i = 0; i < 3; i++)
                if (name.StartsWith(prefixes[i])) { down[i] = true; name = name.Substring(prefixes[i].Length); i = -1; }
            int vk = name == "Enter" ? 13 : name == "Tab" ? 9 : name.Length == 4 && name.StartsWith("Num") && char.IsDigit(name[3]) ? 96 + name[3] - '0' : -1;
            if (vk < 0) throw new ArgumentException("Unknown key " + name);
            string typed = down[1] || down[2] ? null : vk == 13 ? (down[0] ? "\v" : "\r") : vk == 9 ? "\t" : name.Substring(3);
            for (int i = 0; i < 3; i++) if (down[i]) StandInHold(held[i], 1);
            Press(vk, false, typed);
            for (int i = 0; i < 3; i++) if (down[i]) StandInHold(held[i], 0);
        }

        // Down through the hook; typed by the application unless swallowed; up; then the loop runs.
        private void Press(int vk, bool shift, string typed)
        {
            StandInFocusClass(Application.WindowClass);
            if (shift) StandInHold(0x10, 1);
            if (StandInKey(vk, 1) == 0 && typed != null) Application.TypeKey(typed);
            TypePosted();
            StandInKey(vk, 0);
            if (shift) StandInHold(0x10, 0);
            Pump(120);
        }

        private void TypePosted()
        {
            string s = string.Empty;
            for (int unit; (unit = StandInTakeChar()) >= 0; ) s += (char)unit;
            if (s.Length > 0) Application.TypeKey(s);
        }

        private static void KeyFor(string ch, out int vk, out bool shift)
        {
            const string plain = " \t\r\n.,;/-'", shifted = "!?:\"()";
            int[] plainKeys = { 0x20, 0x09, 0x0D, 0x0D, 0xBE, 0xBC, 0xBA, 0xBF, 0xBD, 0xDE };
            int[] shiftedKeys = { 0x31, 0xBF, 0xBA, 0xDE, 0x39, 0x30 };
            char c = ch[0];
            shift = false;
            if (ch.Length == 1 && c >= 'a' && c <= 'z') vk = char.ToUpperInvariant(c);
            else if (ch.Length == 1 && ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))) { vk = c; shift = c >= 'A'; }
            else if (ch.Length == 1 && plain.IndexOf(c) >= 0) vk = plainKeys[plain.IndexOf(c)];
            else if (ch.Length == 1 && shifted.IndexOf(c) >= 0) { vk = shiftedKeys[shifted.IndexOf(c)]; shift = true; }
            else vk = 0xE7;   // VK_PACKET: a character the keyboard layout sends as it is
        }

        private XElement Control(string id)
        {
            XElement e;
            if (!controls.TryGetValue(id, out e)) throw new ArgumentException("No ribbon control " + id);
            return e;
        }

        private object Callback(XElement e, string attribute, string id, params object[] rest)
        {
            string method = (string)e.Attribute(attribute);
            if (method == null) throw new InvalidOperationException(id + " has no " + attribute);
            return Invoke(method, id, rest);
        }

        internal void ReadLabels()
        {
            Labels.Clear();
            foreach (KeyValuePair<string, XElement> c in controls)
                if (c.Value.Attribute("getLabel") != null)
                    Labels[c.Key] = (string)Callback(c.Value, "getLabel", c.Key);
        }

        // Calls a method of the add-in by name; a control id becomes an IRibbonControl, numbers
        // become the enums the method asks for.
        private object Invoke(string name, string controlId, params object[] args)
        {
            MethodInfo m = addIn.GetType().GetMethod(name);
            if (m == null) throw new MissingMethodException(addIn.GetType().Name, name);
            ParameterInfo[] ps = m.GetParameters();
            List<object> all = new List<object>();
            if (controlId != null) all.Add(new ControlProxy(ps[0].ParameterType, controlId).GetTransparentProxy());
            all.AddRange(args);
            for (int i = 0; i < ps.Length; i++)
            {
                Type t = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
                if (t.IsEnum && all[i] is int) all[i] = Enum.ToObject(t, all[i]);
            }
            try { return m.Invoke(addIn, all.ToArray()); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        // Office's message boxes are answered here: the text is recorded, the answer is the
        // one queued, else Yes where it is offered, else OK.
        private void AnswerBoxes()
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                Type t = f.GetType();
                if (t.Name != "MessageBoxForm" || !f.Visible) continue;
                Messages.Add((string)t.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                MessageBoxButtons buttons = (MessageBoxButtons)t.GetField("msgbox_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                f.DialogResult = answers.Count > 0 ? answers.Dequeue()
                    : buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.OK;
                f.Close();
            }
        }

        // The IRibbonControl that Office hands each callback: its Id.
        private sealed class ControlProxy : RealProxy
        {
            private readonly string id;
            public ControlProxy(Type type, string id) : base(type) { this.id = id; }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                return new ReturnMessage(call.MethodName == "get_Id" ? id : null, null, 0, call.LogicalCallContext, call);
            }
        }
    }

    // The ribbon object handed to the add-in's onLoad: Invalidate makes the host read labels again.
    public class RibbonUI
    {
        private readonly Host host;
        internal RibbonUI(Host host) { this.host = host; }
        public void Invalidate() { host.ReadLabels(); }
    }
}
