/*
 * Every property reads or writes the registry on each access, with nothing cached, so a value set
 * in one Office application is seen by the others on their next read. All values are stored as
 * strings: flags as "1" or "0" and indexes as decimal text. Reading falls back to a default on any
 * failure, and a failed write is only logged, so getting or setting a single value does not throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace AdlamOffice
{
    // The user's choices, kept per user in the registry under HKCU\Software\ADLaM Office
    // so that they outlive the Office session.
    public static class Settings
    {
        private const string Key = @"Software\ADLaM Office";

        // The built-in ADLaM fonts, offered for text and for page, slide and list numbers,
        // and the add-in's digit font for each.
        public static readonly string[] PageFonts = { "Noto Sans Adlam", "Noto Sans Adlam Unjoined", "Ebrima" };
        /// <summary>
        /// Pairs with PageFonts by index, so both arrays must keep the same length and order;
        /// PageFontIndex and DigitFontFor pick from both.
        /// </summary>
        public static readonly string[] DigitFonts = { "ADLaM Office Digits Noto", "ADLaM Office Digits Unjoined", "ADLaM Office Digits Ebrima" };

        /// <summary>
        /// The order must match each text array in Labels and the names in Labels.Languages.
        /// </summary>
        public static readonly string[] LanguageCodes = { "en", "fr" };

        private static string Get(string name, string fallback)
        {
            try
            {
                // A missing key or value, or a value that is not a string such as a DWORD, gives
                // the fallback.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key))
                    return k == null ? fallback : (k.GetValue(name) as string ?? fallback);
            }
            catch { return fallback; }
        }

        private static void Set(string name, string value)
        {
            try
            {
                // CreateSubKey opens the key, or creates it on the first write.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
                    k.SetValue(name, value);
            }
            catch (Exception e) { Log.Error("Settings " + name, e); }
        }

        /// <summary>
        /// Anything but "1" reads as false, including a missing value.
        /// </summary>
        private static bool Flag(string name) { return Get(name, "0") == "1"; }
        private static void Flag(string name, bool value) { Set(name, value ? "1" : "0"); }

        public static bool WordMode { get { return Flag("WordMode"); } set { Flag("WordMode", value); } }
        public static bool ExcelMode { get { return Flag("ExcelMode"); } set { Flag("ExcelMode", value); } }
        public static bool PowerPointMode { get { return Flag("PowerPointMode"); } set { Flag("PowerPointMode", value); } }
        public static bool AutoCapital { get { return Flag("AutoCapital"); } set { Flag("AutoCapital", value); } }
        public static bool NumpadAdlam { get { return Flag("NumpadAdlam"); } set { Flag("NumpadAdlam", value); } }
        public static bool ExcelConvertOnEntry { get { return Flag("ExcelConvertOnEntry"); } set { Flag("ExcelConvertOnEntry", value); } }
        public static bool LegacyMode { get { return Flag("LegacyMode"); } set { Flag("LegacyMode", value); } }

        public static string DecimalSeparator { get { return Get("DecimalSeparator", "."); } set { Set("DecimalSeparator", value); } }
        public static string Language { get { return Get("Language", "en"); } set { Set("Language", value); } }
        public static string Font { get { return Get("Font", "Noto Sans Adlam"); } set { Set("Font", value); } }

        // The built-in fonts, then those the user added, one line each in the registry.
        public static string[] Fonts
        {
            get
            {
                List<string> all = new List<string>(PageFonts);
                // Custom fonts are one string of names separated by '\n'; empty pieces and names
                // already listed, such as a built-in font, are dropped.
                foreach (string f in Get("CustomFonts", string.Empty).Split('\n'))
                    if (f.Length > 0 && !all.Contains(f)) all.Add(f);
                return all.ToArray();
            }
        }

        public static void AddCustomFont(string name)
        {
            // The comparison is case-sensitive, so "ebrima" would be stored as a new custom font.
            if (Array.IndexOf(Fonts, name) >= 0) return;
            string custom = Get("CustomFonts", string.Empty);
            // The first custom font is stored alone and later ones are appended after a '\n', so
            // adding "A" and then "B" stores "A\nB".
            Set("CustomFonts", custom.Length == 0 ? name : custom + "\n" + name);
        }

        /// <summary>
        /// A chosen font that is no longer listed gives -1, which becomes 0, the first built-in
        /// font, while Font still returns the stored name.
        /// </summary>
        public static int FontIndex { get { return Math.Max(0, Array.IndexOf(Fonts, Font)); } }

        public static int PageFontIndex
        {
            get
            {
                int i;
                // A stored value that is not a number, or is out of range such as "5" with three
                // page fonts, reads as 0; the setter stores any value unchecked and the getter
                // corrects it.
                return int.TryParse(Get("PageFontIndex", "0"), out i) && i >= 0 && i < PageFonts.Length ? i : 0;
            }
            set { Set("PageFontIndex", value.ToString()); }
        }

        public static string NumberFont { get { return PageFonts[PageFontIndex]; } }
        public static string DigitFont { get { return DigitFonts[PageFontIndex]; } }

        // The digit font that goes with a number font, or null when it is not installed.
        public static string DigitFontFor(string numberFont)
        {
            int i = Array.IndexOf(PageFonts, numberFont);
            if (i < 0) return null;
            // The result is also null for a font that is not in PageFonts.
            return Connect.FontInstalled(DigitFonts[i]) ? DigitFonts[i] : null;
        }

        public static string InstallFolder
        {
            // The folder of the add-in's own assembly file.
            get { return Path.GetDirectoryName(typeof(Settings).Assembly.Location); }
        }
    }
}
