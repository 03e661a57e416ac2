/*
 * Wraps an application object that is supplied at construction and accessed late-bound, and holds
 * state shared by the rest of the partial class. Its helpers fetch the active document only when
 * one is open, and they set a font name on one or all font slots while ignoring any failures.
 */
using System;
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class WordFeatures
    {
        private const int RtlOrder = 0;
        private const int LtrOrder = 1;
        private const int StyleNormal = -1;
        private const int ReplaceOne = 1;
        private const int ReplaceAll = 2;
        private const int MaxPageDigits = 4;

        private readonly dynamic app;
        /// <summary>
        /// Ordinal ignore-case comparison makes entries that differ only by letter case count as
        /// one.
        /// </summary>
        private readonly HashSet<string> applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int lastCapitalized = -1;
        private int lastNameFix = -1;

        public WordFeatures(object application)
        {
            app = application;
        }

        /// <summary>Null when no document is open - prevents a COM crash.</summary>
        private dynamic ActiveDocOrNull()
        {
            try
            {
                // Checking Count first avoids reading ActiveDocument with nothing open, and any
                // exception from either access also yields null.
                return (app.Documents.Count > 0) ? app.ActiveDocument : null;
            }
            catch
            {
                return null;
            }
        }

        private static void SetFonts(dynamic font, string name, bool allSlots)
        {
            // Each slot has its own try, so one failing assignment does not stop the rest; with
            // allSlots false only NameBi is set.
            try { font.NameBi = name; } catch { }
            if (!allSlots) return;
            try { font.Name = name; } catch { }
            try { font.NameAscii = name; } catch { }
            try { font.NameOther = name; } catch { }
        }
    }
}
