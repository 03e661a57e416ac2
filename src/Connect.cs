/*
 * Connects the ADLaM tools to a running Office host and routes the host's ribbon and keyboard
 * traffic to per-host feature objects. OnConnection reads the host's Name and creates the matching
 * WordFeatures, ExcelFeatures or PowerPointFeatures. For Word and PowerPoint it also installs a
 * KeyboardHook, and for every host it starts a two-second timer that applies the current mode to
 * newly opened files. GetCustomUI returns ribbon XML whose controls call back into the public
 * methods here by name, so each control id is at once a label key and a switch case in the button,
 * toggle and dropdown handlers. Lasting choices live in Settings; ribbon callbacks change them and
 * call Refresh so the host re-reads labels and pressed states.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace AdlamOffice
{
    // The Add-in, which also provides the Ribbon.
    [ComVisible(true)]
    [Guid("3B9A6F12-8C4D-4E27-B5A0-9D1F7C2E6A31")]
    [ProgId("ADLaM.Office.Connect")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // ------------------------------------------------------------
        //  IDTExtensibility2: host lifecycle
        // ------------------------------------------------------------

        private dynamic app;
        /// <summary>
        /// Host flags are set once in Connected from a substring match on the host's Name. Later
        /// callbacks branch on them, so an unrecognised host gets no features and no ribbon.
        /// </summary>
        private bool isWord;
        private bool isExcel;
        private bool isPpt;
        /// <summary>
        /// Only the feature object matching the host is created. The others stay null and are used
        /// only behind the matching host flag.
        /// </summary>
        private PowerPointFeatures ppt;
        private WordFeatures word;
        private ExcelFeatures excel;
        /// <summary>
        /// Created for Word and PowerPoint only; Excel works through its own hooked events instead.
        /// </summary>
        private KeyboardHook keys;
        /// <summary>
        /// Cached copy of Settings.AutoCapital that the key handlers read; Toggle updates both
        /// together.
        /// </summary>
        private bool autoCap;
        /// <summary>
        /// Error counter shared by the typing handlers. It goes up on every failure, but only the
        /// first five failures are logged, so a fault that repeats on every word does not flood the
        /// log.
        /// </summary>
        private int capErrors;
        /// <summary>
        /// Polling timer, started in Connected and stopped in OnDisconnection.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Ribbon object handed over in OnLoad. It is null until then, which makes Refresh do
        /// nothing.
        /// </summary>
        private dynamic ribbon;
		/// <summary>
		/// Set while the ribbon XML is built and read by the case group, which leaves out the
		/// addCapital button when it is true.
		/// </summary>
		private bool excelHost;

        /// <summary>
        /// COM creates the add-in through its ProgId with this parameterless constructor; all setup
        /// waits for OnConnection.
        /// </summary>
        public Connect()
        {
        }

        public void OnConnection(object Application,
            ext_ConnectMode ConnectMode,
            object AddInInst,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom)
        {
            Log.Write("OnConnection start, mode " + ConnectMode + ", .NET " +
                System.Environment.Version + ", 64-bit process " + (IntPtr.Size == 8));
            // Unhandled exceptions anywhere in the AppDomain are only logged here; the handler
            // does not keep the process from ending.
            AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
            {
                Log.Write("UNHANDLED: " + e.ExceptionObject);
            };

            // A failure during setup is logged instead of thrown back to the host. The add-in
            // stays loaded with whatever parts were set up before the error.
            try
            {
                Connected(Application);
                Log.Write("OnConnection done: " + (isWord ? "Word" : isExcel ? "Excel" : isPpt ? "PowerPoint" : "other host"));
            }
            catch (Exception ex)
            {
                Log.Error("OnConnection", ex);
            }
        }

        private void Connected(object Application)
        {
            app = Application;

            string name = string.Empty;
            // If reading Name fails, name stays empty and all three flags end up false. Only the
            // timer below then starts, and its ticks do nothing.
            try { name = app.Name; } catch { }

            // These are case-insensitive substring tests, so a Name such as "Microsoft Word" sets
            // isWord.
            isWord = name.IndexOf("Word", StringComparison.OrdinalIgnoreCase) >= 0;
            isExcel = name.IndexOf("Excel", StringComparison.OrdinalIgnoreCase) >= 0;
            isPpt = name.IndexOf("PowerPoint", StringComparison.OrdinalIgnoreCase) >= 0;

            if (isPpt)
            {
                ppt = new PowerPointFeatures(Application);
                autoCap = Settings.AutoCapital;
                // PowerPoint's filter delegate returns true for every string. Word's filter below
                // returns true only for the exact string "_WwG".
                keys = new KeyboardHook(delegate(string c) { return true; }, OnPptKeyDown, OnPptKeyUp);
            }
            // The decimal separator is copied into AdlamText for every host, including
            // unrecognised ones.
            AdlamText.DecimalSeparator = Settings.DecimalSeparator;

            if (isWord)
            {
                word = new WordFeatures(Application);
                keys = new KeyboardHook(delegate(string c) { return c == "_WwG"; }, OnWordKeyDown, OnWordKeyUp);
                autoCap = Settings.AutoCapital;
            }

            if (isExcel)
            {
                excel = new ExcelFeatures(Application);
                // HookEvents is paired with UnhookEvents in OnDisconnection.
                excel.HookEvents();
            }

            // New documents and workbooks open outside our own button clicks, so
            // a lightweight timer picks them up.
            timer = new Timer();
            // Every two seconds AutoApply runs on the UI thread, because a Windows Forms timer
            // ticks through the thread's message loop.
            timer.Interval = 2000;
            timer.Tick += delegate { AutoApply(); };
            timer.Start();
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom)
        {
            Log.Write("OnDisconnection " + RemoveMode);
            // Each cleanup step has its own try, so a failure in one still lets the others run;
            // app is cleared last.
            try { if (timer != null) timer.Stop(); } catch { }
            try { if (keys != null) keys.Dispose(); } catch { }
            try { if (excel != null) excel.UnhookEvents(); } catch { }
            app = null;
        }

        /// <summary>
        /// These IDTExtensibility2 members have no work to do but must exist to satisfy the
        /// interface.
        /// </summary>
        public void OnAddInsUpdate([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom) { }
        public void OnStartupComplete([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom) { }
        public void OnBeginShutdown([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom) { }

        // ------------------------------------------------------------
        //  Typing: digits, case of words
        // ------------------------------------------------------------

        private bool OnWordKeyDown(int vk, int scan)
        {
            // Leave keyboard shortcuts alone.
            if (KeyboardHook.IsDown(0x11) || KeyboardHook.IsDown(0x12)) return false;

            // Numpad keys 0 to 9 have virtual-key codes 96 to 105, so vk - 96 is the digit; numpad
            // 7 arrives as 103 and types digit 7. A true result tells the hook that this handler
            // dealt with the key.
            if (vk >= 96 && vk <= 105 && Settings.WordMode && Settings.NumpadAdlam)
            {
                word.TypeDigit(vk - 96);
                return true;
            }

            // Tab is taken only when HandleTab reports it handled the key; the Shift state is
            // passed along to it.
            if (vk == 9 && word.HandleTab(KeyboardHook.IsDown(0x10))) return true;

            // On Enter the word just typed is finished first, even when Shift is held. Only plain
            // Enter then goes to HandleEnter, which gets a scheduler that delays its follow-up
            // work by 60 ms. Shift+Enter falls through and returns false.
            if (vk == 13)
            {
                WordFinished();
                if (!KeyboardHook.IsDown(0x10)) return word.HandleEnter(delegate(Action a) { Later(a, 60); });
            }

            return false;
        }

        private void OnWordKeyUp(int vk)
        {
            // A word ends on space, Tab, the OEM key ranges 186–192 and 219–223, key 226, or a
            // top-row digit pressed with Shift. The check runs on key-up and is delayed 30 ms, so
            // the host has inserted the character before the word behind the cursor is fixed.
            bool wordEnded = vk == 32 || vk == 9 || (vk >= 186 && vk <= 192) ||
                (vk >= 219 && vk <= 223) || vk == 226 ||
                (vk >= 48 && vk <= 57 && KeyboardHook.IsDown(0x10));
            if (wordEnded) Later(WordFinished, 30);
        }

        private void WordFinished()
        {
            // The name fix and the capitalisation are guarded separately, so a failing name fix
            // still lets capitalisation run when autoCap is on.
            try { word.FixAdlamNameBeforeCursor(); } catch (Exception ex) { if (capErrors++ < 5) Log.Error("FixAdlamName", ex); }
            if (autoCap) CapitalizeLastWord();
        }

        private void CapitalizeLastWord()
        {
            try { word.CapitalizeLastWord(); }
            catch (Exception ex) { if (capErrors++ < 5) Log.Error("CapitalizeLastWord", ex); }
        }

        // Runs an action a fraction of a second later. Used for things that
        // must happen after the host has processed the keystroke.
        private static void Later(Action a, int ms)
        {
            // Each call makes a new one-shot timer. The tick stops and disposes the timer before
            // running the action, so the action runs once, and any exception it throws is logged
            // instead of recurring on later ticks.
            Timer t = new Timer();
            t.Interval = ms;
            t.Tick += delegate
            {
                t.Stop();
                t.Dispose();
                try { a(); } catch (Exception ex) { Log.Error("deferred", ex); }
            };
            t.Start();
        }

        private void AutoApply()
        {
            // Nothing is applied to a host while its mode setting is off. A failure is logged and
            // the polling timer keeps running, so the next tick tries again.
            try
            {
                if (isWord && Settings.WordMode) word.ApplyModeToNewDocuments();
                if (isExcel && Settings.ExcelMode) excel.ApplyModeToNewWorkbooks();
                if (isPpt && Settings.PowerPointMode) ppt.Tick();
            }
            catch (Exception ex)
            {
                Log.Error("AutoApply", ex);
            }
        }

        // ------------------------------------------------------------
        //  IRibbonExtensibility: building the ribbon
        //
        //  Built as strings.
        // ------------------------------------------------------------

        public string GetCustomUI(string RibbonID)
        {
            Log.Write("GetCustomUI " + RibbonID);
            // An error becomes a logged null, which leaves the host with no custom ribbon instead
            // of a failure.
            try { return CustomUI(RibbonID); }
            catch (Exception e) { Log.Error("GetCustomUI", e); return null; }
        }

        private string CustomUI(string RibbonID)
        {
            // Only each recognised host's main document ribbon gets the tab; any other RibbonID
            // gets null.
            if (isWord && RibbonID == "Microsoft.Word.Document") return BuildRibbon(true);
            if (isExcel && RibbonID == "Microsoft.Excel.Workbook") return BuildRibbon(false);
            if (isPpt && RibbonID == "Microsoft.PowerPoint.Presentation") return BuildPptRibbon();
            return null;
        }

        /// <summary>
        /// Closes the quote of the id attribute and adds the label callback, so the builders write
        /// the id followed by L.
        /// </summary>
        private const string L = "\" getLabel=\"GetLabel\"";

        // Buttons get their Office icon. The host asks for a label, GetLabel answers.
        private static string Btn(string id, string image, bool large = false)
        {
            // For example, Btn("fix", "Refresh", true) builds <button id="fix" getLabel="GetLabel"
            // imageMso="Refresh" size="large" onAction="OnButton"/>. Values are joined without XML
            // escaping, so ids and image names must not contain quotes or angle brackets.
            return "<button id=\"" + id + L + " imageMso=\"" + image + "\" size=\"" +
                (large ? "large" : "normal") + "\" onAction=\"OnButton\"/>";
        }

        private static string MenuBtn(string id, string image)
        {
            // Same as Btn without a size attribute, for items placed inside a menu element.
            return "<button id=\"" + id + L + " imageMso=\"" + image + "\" onAction=\"OnButton\"/>";
        }

        private static string Tgl(string id, string image, bool large = false)
        {
            // Toggles read their state through GetPressed and report clicks, with the new pressed
            // value, to OnToggle.
            return "<toggleButton id=\"" + id + L + " imageMso=\"" + image + "\" size=\"" +
                (large ? "large" : "normal") + "\" getPressed=\"GetPressed\" onAction=\"OnToggle\"/>";
        }

        // Office's own command, labelled through GetLabel.
        private static string Native(string idMso)
        {
            // Built-in commands keep Office's behaviour. Only their label comes from GetLabel,
            // which maps these idMso values to label keys.
            return "<control idMso=\"" + idMso + "\" getLabel=\"GetLabel\"/>";
        }

        private static string Group(string id, string inner)
        {
            // The group id is also looked up as a label key.
            return "<group id=\"" + id + "\" getLabel=\"GetLabel\">" + inner + "</group>";
        }

        private static string Drop(string id, string width)
        {
            // The item count, item labels and selected item all come from callbacks keyed by id,
            // so every dropdown id must be handled in Items and GetSelectedIndex. sizeString sets
            // the width from a sample text rather than a number.
            return "<dropDown id=\"" + id + L + " sizeString=\"" + width +
                "\" getItemCount=\"GetItemCount\" getItemLabel=\"GetItemLabel\"" +
                " getSelectedItemIndex=\"GetSelectedIndex\" onAction=\"OnDropDown\"/>";
        }

        private string BuildRibbon(bool forWord)
        {
			// excelHost must be set before the case group below is appended, because that group
			// reads it.
			excelHost = !forWord;
            StringBuilder r = new StringBuilder();
            // onLoad makes the host call OnLoad, which stores the ribbon object that Refresh later
            // invalidates.
            r.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"OnLoad\"><ribbon><tabs>");
            r.Append("<tab id=\"tab\" getLabel=\"GetLabel\">");

            // The font control is a comboBox, so a typed name reaches OnFontChange as text; the
            // text it shows comes from GetFontText.
            r.Append(Group("grpMode",
                Tgl("mode", "AlignRight", true) +
                "<comboBox id=\"font\" getLabel=\"GetLabel\" sizeString=\"Noto Sans Adlam  \" getItemCount=\"GetItemCount\"" +
                " getItemLabel=\"GetItemLabel\" getText=\"GetFontText\" onChange=\"OnFontChange\"/>" +
                Drop("lang", "Noto Sans Adlam  ") +
                Btn("rtlPara", "AlignRight", false) +
                Btn("ltrPara", "AlignLeft", false) +
                (forWord ? Btn("makeDefault", "FileSave", false) : "")));

            // Office's own commands, labelled through GetLabel.
            r.Append("<group id=\"grpFormat\" getLabel=\"GetLabel\">" +
                Native("Bold") + Native("Italic") + Native("Underline") + Native("FontColorPicker") +
                "</group>");

            // The addCapital button is left out when excelHost is true.
            r.Append(Group("grpCase",
                Btn("upper", "ChangeCaseGallery", false) +
                Btn("lower", "ChangeCaseGallery", false) +
                Btn("capWords", "ChangeCaseGallery", false) +
                Btn("sentence", "ChangeCaseGallery", false) +
                Tgl("autoCap", "ChangeCaseGallery", false) +
                (excelHost ? "" : Btn("addCapital", "ChangeCaseGallery", false))));

            // Word gets the numpad toggle; Excel gets the convert-on-entry toggle and the fnHelp
            // button instead.
            r.Append(Group("grpDigits",
                Btn("toAdlam", "Numbering", false) + Btn("toLatin", "Numbering", false) +
                (forWord ? Tgl("numpad", "Numbering", false) : Tgl("convertEntry", "Numbering", false) + Btn("fnHelp", "FunctionWizard", false))));

            // Page numbers, list styles, indenting and the table of contents appear only in Word's
            // tab.
            if (forWord)
            {
                r.Append(Group("grpNumbers",
                    "<menu id=\"pageNum" + L + " imageMso=\"HeaderFooterPageNumberInsert\" size=\"large\">" +
                    MenuBtn("pageNumFooter", "HeaderFooterPageNumberInsert") +
                    MenuBtn("pageXofYFooter", "HeaderFooterPageNumberInsert") +
                    MenuBtn("pageNumHeader", "HeaderFooterPageNumberInsert") +
                    MenuBtn("pageNumHere", "HeaderFooterPageNumberInsert") + "</menu>" +
                    Drop("pageFont", "Noto Sans Adlam  ") +
                    "<menu id=\"list" + L + " imageMso=\"Numbering\" size=\"large\">" +
                    MenuBtn("listDot", "Numbering") + MenuBtn("listParen", "Numbering") +
                    MenuBtn("listMulti", "Numbering") + MenuBtn("listNone", "Numbering") + "</menu>" +
                    Btn("renumber", "Refresh", false) +
                    Btn("indent", "IndentIncrease", false) +
                    Btn("outdent", "IndentDecrease", false) +
                    Btn("toc", "Numbering", false)));
            }

            // The legacy toggle appears in the Word and Excel tabs but not in PowerPoint's.
            r.Append(Group("grpFix",
                Btn("fix", "Refresh", true) + Tgl("legacy", "ControlsGallery", false)));

            r.Append(Group("grpHelp", Btn("help", "Help", true)));

            r.Append("</tab></tabs></ribbon></customUI>");
            return r.ToString();
        }

        // PowerPoint: slide numbers instead of page numbers, no legacy toggle.
        private string BuildPptRibbon()
        {
			// Clearing excelHost keeps addCapital in PowerPoint's case group.
			excelHost = false;
            StringBuilder r = new StringBuilder();
            r.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"OnLoad\"><ribbon><tabs>");
            r.Append("<tab id=\"tab\" getLabel=\"GetLabel\">");

            r.Append(Group("grpMode",
                Tgl("mode", "AlignRight", true) +
                "<comboBox id=\"font\" getLabel=\"GetLabel\" sizeString=\"Noto Sans Adlam  \" getItemCount=\"GetItemCount\"" +
                " getItemLabel=\"GetItemLabel\" getText=\"GetFontText\" onChange=\"OnFontChange\"/>" +
                Drop("lang", "Noto Sans Adlam  ") +
                Btn("rtlPara", "AlignRight", false) +
                Btn("ltrPara", "AlignLeft", false)));

            r.Append("<group id=\"grpFormat\" getLabel=\"GetLabel\">" +
                Native("Bold") + Native("Italic") + Native("Underline") + Native("FontColorPicker") +
                "</group>");

            r.Append(Group("grpCase",
                Btn("upper", "ChangeCaseGallery", false) +
                Btn("lower", "ChangeCaseGallery", false) +
                Btn("capWords", "ChangeCaseGallery", false) +
                Btn("sentence", "ChangeCaseGallery", false) +
                Tgl("autoCap", "ChangeCaseGallery", false) +
                (excelHost ? "" : Btn("addCapital", "ChangeCaseGallery", false))));

            // This numpad toggle drives the digit typing in OnPptKeyDown.
            r.Append(Group("grpDigits",
                Btn("toAdlam", "Numbering", false) + Btn("toLatin", "Numbering", false) +
                Tgl("numpad", "Numbering", false)));

            // A slide-number button replaces Word's page-number menu. The list menu has no
            // multilevel item, and there are no indent, outdent or table-of-contents buttons;
            // every id here is handled in PptButton.
            r.Append(Group("grpNumbers",
                Btn("slideNum", "HeaderFooterPageNumberInsert", true) +
                Drop("pageFont", "Noto Sans Adlam  ") +
                "<menu id=\"list" + L + " imageMso=\"Numbering\" size=\"large\">" +
                MenuBtn("listDot", "Numbering") + MenuBtn("listParen", "Numbering") +
                MenuBtn("listNone", "Numbering") + "</menu>" +
                Btn("renumber", "Refresh", false)));

            r.Append(Group("grpFix", Btn("fix", "Refresh", true)));

            r.Append(Group("grpHelp", Btn("help", "Help", true)));

            r.Append("</tab></tabs></ribbon></customUI>");
            return r.ToString();
        }

        private bool OnPptKeyDown(int vk, int scan)
        {
            if (KeyboardHook.IsDown(0x11) || KeyboardHook.IsDown(0x12)) return false;
            // Numpad digits are replaced only when ppt.TextIsSelected is true. The posted
            // character is AdlamText.DigitZero plus the digit, so numpad 4 (vk 100) posts
            // DigitZero + 4.
            if (vk >= 96 && vk <= 105 && Settings.PowerPointMode && Settings.NumpadAdlam && ppt.TextIsSelected())
            {
                KeyboardHook.PostChar(AdlamText.DigitZero + (vk - 96));
                return true;
            }
            // Unlike the Word path, an exception from HandleEnter is caught here. The method then
            // returns false for that Enter.
            if (vk == 13)
            {
                PptWordFinished();
                if (!KeyboardHook.IsDown(0x10))
                    try { return ppt.HandleEnter(delegate(Action a) { Later(a, 60); }); }
                    catch (Exception ex) { Log.Error("PowerPoint Enter", ex); }
            }
            return false;
        }

        private void OnPptKeyUp(int vk)
        {
            // Same word-ending keys as OnWordKeyUp, with the same 30 ms delay.
            bool ended = vk == 32 || vk == 9 || (vk >= 186 && vk <= 192) ||
                (vk >= 219 && vk <= 223) || vk == 226 ||
                (vk >= 48 && vk <= 57 && KeyboardHook.IsDown(0x10));
            if (ended) Later(PptWordFinished, 30);
        }

        private void PptWordFinished()
        {
            // PowerPoint applies capitalisation inside WordFinished, so the cached autoCap flag is
            // passed in instead of acted on here. Failures share the five-entry log limit with the
            // Word path.
            try { ppt.WordFinished(autoCap); }
            catch (Exception ex) { if (capErrors++ < 5) Log.Error("PowerPoint word", ex); }
        }

        // Adds one word to the list of properly-cased words, after checking it is a single word.
        private static bool AddCapitalWord(string w)
        {
            // Null becomes empty, and only a space character counts as a separator. Empty input or
            // text containing a space shows the selectWord notice and returns false.
            w = (w ?? string.Empty).Trim();
            if (w.Length == 0 || w.IndexOf(' ') >= 0)
            {
                MessageBox.Show(Labels.Get("selectWord"), "ADLaM", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // True is returned both when the word is new and when it was already known. The
            // message shows the word as AdlamNameFix returns it, or as entered when that returns
            // null.
            bool added = AdlamText.AddProperNoun(w);
            MessageBox.Show(string.Format(Labels.Get(added ? "capitalAdded" : "capitalKnown"),
                AdlamText.AdlamNameFix(w) ?? w), "ADLaM", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }

        private void PptButton(string id)
        {
            // Unknown ids do nothing. The four case ids are passed straight through to ChangeCase.
            switch (id)
            {
                case "rtlPara": ppt.SetDirection(true); break;
                case "ltrPara": ppt.SetDirection(false); break;
                case "upper":
                case "lower":
                case "capWords":
                case "sentence": ppt.ChangeCase(id); break;
                case "toAdlam": ppt.ConvertDigits(true); break;
                case "toLatin": ppt.ConvertDigits(false); break;
                case "slideNum": ppt.SlideNumbers(); break;
                // The list style is the character written after each number, either '.' or ')'.
                case "listDot": ppt.NumberedList('.'); break;
                case "listParen": ppt.NumberedList(')'); break;
                case "renumber": ppt.Renumber(); break;
                case "listNone": ppt.RemoveNumbering(); break;
                case "addCapital": AddCapitalWord(ppt.SelectedWord()); break;
                case "fix": ppt.FixDisplay(); break;
                case "help": MessageBox.Show(Labels.Get("helpPowerPoint"), "ADLaM for Office", MessageBoxButtons.OK, MessageBoxIcon.Information); break;
            }
        }

        // ------------------------------------------------------------
        //  Labels, state, font list
        // ------------------------------------------------------------

        public string GetLabel(IRibbonControl control)
        {
            try
            {
                string id = control.Id;
                // The four built-in controls have idMso values that are not label keys, so they
                // are mapped to lowercase keys; every other id is its own key. On error the
                // control shows an empty label.
                switch (id)
                {
                    case "Bold": id = "bold"; break;
                    case "Italic": id = "italic"; break;
                    case "Underline": id = "underline"; break;
                    case "FontColorPicker": id = "fontColor"; break;
                }
                return Labels.Get(id);
            }
            catch (Exception e) { Log.Error("GetLabel", e); return string.Empty; }
        }

        public void OnLoad(object ribbonUI)
        {
            // Refresh does nothing until this has run.
            ribbon = ribbonUI;
            Log.Write("Ribbon loaded");
        }

        private void Refresh()
        {
            // Invalidate makes the host call every get callback again, so labels, pressed states
            // and selections show the current Settings. Failures are ignored.
            try { if (ribbon != null) ribbon.Invalidate(); }
            catch { }
        }

        private string[] Items(string id)
        {
            // Any id other than lang and pageFont, such as the font comboBox, lists
            // Settings.Fonts.
            return id == "lang" ? Labels.Languages : (id == "pageFont" ? Settings.PageFonts : Settings.Fonts);
        }

        public int GetItemCount(IRibbonControl control)
        {
            // A failure shows an empty list rather than an error.
            try { return Items(control.Id).Length; } catch { return 0; }
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            try
            {
                string[] item = Items(control.Id);
                // An out-of-range index gives an empty label.
                return index >= 0 && index < item.Length ? item[index] : string.Empty;
            }
            catch { return string.Empty; }
        }

        public int GetSelectedIndex(IRibbonControl control)
        {
            try
            {
                string id = control.Id;
                // The language names come from Labels.Languages, but the index is looked up in
                // Settings.LanguageCodes, so both arrays must stay in the same order. A language
                // missing from the codes gives -1, which Math.Max turns into 0, the first item.
                return id == "lang" ? Math.Max(0, Array.IndexOf(Settings.LanguageCodes, Settings.Language))
                     : id == "pageFont" ? Settings.PageFontIndex
                     : Settings.FontIndex;
            }
            catch { return 0; }
        }

        public string GetFontText(IRibbonControl control)
        {
            return Settings.Font;
        }

        public void OnFontChange(IRibbonControl control, string text)
        {
            try
            {
                // A blank entry changes nothing; Refresh puts the current font name back in the
                // box.
                string f = (text ?? string.Empty).Trim();
                Log.Write("Font " + f);
                if (f.Length == 0) { Refresh(); return; }
                // A font that is not installed only triggers a notice; it is still saved and
                // applied.
                if (!FontInstalled(f))
                    MessageBox.Show(string.Format(Labels.Get("fontMissing"), f), "ADLaM",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The name is added to the custom list before it becomes current, so it appears in
                // later item lists.
                Settings.AddCustomFont(f);
                Settings.Font = f;
                Refresh();
                // Each host whose mode is on resets with ForgetApplied and then re-applies the
                // font to all open files. The same pair is used wherever the font or mode changes,
                // and errors reach a message box through Run.
                Run(delegate
                {
                    if (isWord && Settings.WordMode) { word.ForgetApplied(); word.ApplyModeToAllOpen(); }
                    if (isExcel && Settings.ExcelMode) { excel.ForgetApplied(); excel.ApplyModeToAllOpen(); }
                    if (isPpt && Settings.PowerPointMode) { ppt.ForgetApplied(); ppt.ApplyModeToAllOpen(); }
                });
            }
            catch (Exception e) { Log.Error("OnFontChange", e); }
        }

        internal static bool FontInstalled(string name)
        {
            try
            {
                // Family names are compared case-insensitively. If listing the installed fonts
                // fails, the font is treated as present, so no notice is shown.
                using (System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection())
                    foreach (System.Drawing.FontFamily f in fonts.Families)
                        if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            catch { return true; }
            return false;
        }

        // Language, page-number font or text font picked from a list.
        public void OnDropDown(IRibbonControl control, string selectedId, int selectedIndex)
        {
            string id = "?";
            try
            {
                id = control.Id;
                Log.Write("DropDown " + id + " " + selectedIndex);
                // An out-of-range language index changes nothing, but the ribbon is still
                // refreshed, so labels are re-read after any language pick.
                if (id == "lang")
                {
                    if (selectedIndex >= 0 && selectedIndex < Settings.LanguageCodes.Length)
                        Settings.Language = Settings.LanguageCodes[selectedIndex];
                    Refresh();
                    return;
                }
                if (id == "pageFont")
                {
                    // The page-number font is applied right away in Word and PowerPoint, whatever
                    // the mode. Word gets Settings.NumberFont and PowerPoint gets
                    // Settings.DigitFont, both read after PageFontIndex is stored.
                    if (selectedIndex < 0 || selectedIndex >= Settings.PageFonts.Length) return;
                    Settings.PageFontIndex = selectedIndex;
                    Run(delegate
                    {
                        if (isWord) word.ChangePageNumberFont(Settings.NumberFont);
                        if (isPpt) ppt.ChangeNumberFont(Settings.DigitFont);
                    });
                    return;
                }
                // Any other dropdown id picks a text font from Settings.Fonts and re-applies it
                // the same way OnFontChange does.
                if (selectedIndex < 0 || selectedIndex >= Settings.Fonts.Length) return;
                Settings.Font = Settings.Fonts[selectedIndex];
                Run(delegate
                {
                    if (isWord && Settings.WordMode) { word.ForgetApplied(); word.ApplyModeToAllOpen(); }
                    if (isExcel && Settings.ExcelMode) { excel.ForgetApplied(); excel.ApplyModeToAllOpen(); }
                    if (isPpt && Settings.PowerPointMode) { ppt.ForgetApplied(); ppt.ApplyModeToAllOpen(); }
                });
            }
            catch (Exception e) { Log.Error("OnDropDown " + id, e); }
        }

        // ------------------------------------------------------------
        //  Toggles
        // ------------------------------------------------------------

        public bool GetPressed(IRibbonControl control)
        {
            try { return Pressed(control.Id); }
            catch (Exception e) { Log.Error("GetPressed", e); return false; }
        }

        private bool Pressed(string id)
        {
            switch (id)
            {
                // The single mode toggle shows Word's setting, PowerPoint's setting, or, for any
                // other host, Excel's setting.
                case "mode": return isWord ? Settings.WordMode : (isPpt ? Settings.PowerPointMode : Settings.ExcelMode);
                case "numpad": return Settings.NumpadAdlam;
                case "convertEntry": return Settings.ExcelConvertOnEntry;
                case "legacy": return Settings.LegacyMode;
                case "autoCap": return Settings.AutoCapital;
            }
            // Unknown ids show as not pressed.
            return false;
        }

        public void OnToggle(IRibbonControl control, bool pressed)
        {
            string id = "?";
            try
            {
                id = control.Id;
                Log.Write("Toggle " + id + " = " + pressed);
                Toggle(id, pressed);
            }
            catch (Exception e) { Log.Error("OnToggle " + id, e); }
        }

        private void Toggle(string id, bool pressed)
        {
            switch (id)
            {
                case "mode":
                    // Turning a mode on re-applies it to all open files at once. Turning it off
                    // only stores the setting and leaves existing formatting as it is.
                    if (isPpt) { Settings.PowerPointMode = pressed; if (pressed) Run(delegate { ppt.ForgetApplied(); ppt.ApplyModeToAllOpen(); }); }
                    else if (isWord) { Settings.WordMode = pressed; if (pressed) Run(delegate { word.ForgetApplied(); word.ApplyModeToAllOpen(); }); }
                    else { Settings.ExcelMode = pressed; if (pressed) Run(delegate { excel.ForgetApplied(); excel.ApplyModeToAllOpen(); }); }
                    break;
                case "numpad": Settings.NumpadAdlam = pressed; break;
                case "convertEntry": Settings.ExcelConvertOnEntry = pressed; break;
                // Both the saved setting and the cached field read by the key handlers change, so
                // the new choice applies from the next finished word.
                case "autoCap": Settings.AutoCapital = pressed; autoCap = pressed; break;
                case "legacy": Settings.LegacyMode = pressed; break;
            }
        }

        // ------------------------------------------------------------
        //  Buttons
        // ------------------------------------------------------------

        public void OnButton(IRibbonControl control)
        {
            string id = "?";
            // Without an id the click cannot be dispatched, so it is logged and dropped.
            try { id = control.Id; }
            catch (Exception e) { Log.Error("OnButton id", e); return; }
            Log.Write("Button " + id);
            Run(delegate
            {
                // The host flags are checked in the order Word, Excel, PowerPoint, so only one
                // handler runs per click.
                if (isWord) WordButton(id);
                else if (isExcel) ExcelButton(id);
                else if (isPpt) PptButton(id);
            });
        }

        private void WordButton(string id)
        {
            switch (id)
            {
                case "rtlPara": word.SetParagraphDirection(true); break;
                case "ltrPara": word.SetParagraphDirection(false); break;
                case "makeDefault":
                    // Making the font the document default needs an explicit Yes; any other answer
                    // leaves things unchanged.
                    if (MessageBox.Show(string.Format(Labels.Get("confirmDefault"), Settings.Font),
                        "ADLaM", MessageBoxButtons.YesNo) == DialogResult.Yes) word.MakeDefault();
                    break;
                case "upper":
                case "lower":
                case "capWords":
                case "sentence":
                    word.ChangeCase(id);
                    break;
                case "addCapital":
                    // The selection is capitalised only when AddCapitalWord accepted it as a
                    // single word.
                    if (AddCapitalWord(word.SelectedWord()))
                        word.CapitalizeSelectedWord();
                    break;
                case "toAdlam": word.ConvertDigits(true); break;
                case "toLatin": word.ConvertDigits(false); break;
                case "pageNumFooter": word.InsertPageNumber("footer", false); break;
                case "pageXofYFooter": word.InsertPageNumber("footer", true); break;
                case "pageNumHeader": word.InsertPageNumber("header", false); break;
                case "pageNumHere": word.InsertPageNumber("cursor", false); break;
                case "listDot": word.ApplyAdlamList('.'); break;
                case "listParen": word.ApplyAdlamList(')'); break;
                case "renumber": word.RenumberDocument(); break;
                case "listMulti": word.ApplyMultilevelList(); break;
                case "indent": word.ChangeListLevel(+1); break;
                case "outdent": word.ChangeListLevel(-1); break;
                case "listNone": word.RemoveNumbering(); break;
                case "toc":
                    // A false result from TableOfContents shows the tocEmpty notice instead.
                    if (!word.TableOfContents())
                        MessageBox.Show(Labels.Get("tocEmpty"), "ADLaM", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case "fix": word.FixDisplay(); break;
                case "help": ShowHelp(true); break;
            }
        }

        private void ExcelButton(string id)
        {
            switch (id)
            {
                case "rtlPara": excel.SetSheetDirection(true); break;
                case "ltrPara": excel.SetSheetDirection(false); break;
                case "upper":
                case "lower":
                case "capWords":
                case "sentence":
                    // The delegate captures the case id, and TransformSelection applies that
                    // function to the selection's values.
                    excel.TransformSelection(delegate(object v) { return ExcelFeatures.CaseTransform(v, id); });
                    break;
                case "toAdlam": excel.TransformSelection(delegate(object v) { return ExcelFeatures.ToAdlam(v); }); break;
                case "toLatin": excel.TransformSelection(delegate(object v) { return ExcelFeatures.ToLatin(v); }); break;
                case "fix": excel.FixDisplay(); break;
                // Both help ids show the Excel help text.
                case "fnHelp":
                case "help": ShowHelp(false); break;
            }
        }

        private static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Log.Error("command", e);
                    // Reflection-based calls wrap the real error in TargetInvocationException, so
                    // the inner message is shown when there is one. The full exception is logged
                    // either way.
                    Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    MessageBox.Show(string.Format(Labels.Get("error"), inner.Message), "ADLaM",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        private static void ShowHelp(bool forWord)
        {
            // PowerPoint help is shown from PptButton, so false here means Excel.
            string key = forWord ? "helpWord" : "helpExcel";
            string msg = Labels.Get(key);
            MessageBox.Show(msg, "ADLaM for Office", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
