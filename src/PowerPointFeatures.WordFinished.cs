/*
 * Corrects the word just typed before a collapsed PowerPoint text cursor: the text from the last
 * paragraph or line break up to the cursor goes to LastWordFix, and any replacement is written
 * only if the target characters still hold the old text.
 */
using System;
using static AdlamOffice.AdlamText;

namespace AdlamOffice {
    public partial class PowerPointFeatures {
		public void WordFinished(bool autoCap) {
			var selection = Selection();
			if (selection == null || (int)selection.Type != ppSelectionText)
				return;
			var range = selection.TextRange2;
			if ((int)range.Length != 0)
				return;
			var shape = selection.ShapeRange.Item(1);
			var textRange = shape.TextFrame2.TextRange;
			string text = textRange.Text ?? string.Empty;
			bool utf16 = Utf16(textRange);
			// Start is one-based, so index is the zero-based cursor offset, which ToIndex maps
			// into text.
			int index = (int)range.Start - 1;
			int textIndex = ToIndex(text, index, utf16);
			if (textIndex > 0 && textIndex <= text.Length) {
				// The span starts after the nearest '\r' or '\v' before the cursor, or at 0 when
				// LastIndexOf finds neither and returns -1.
				int last = Math.Max(text.LastIndexOf('\r', textIndex - 1), text.LastIndexOf('\v', textIndex - 1)) + 1;
				string textSpan = text.Substring(last, textIndex - last);
				WordFix fix;
				if (LastWordFix(textSpan, autoCap, out fix)) {
					int fixIndex = last + fix.Index;
					string fixKey = (string)shape.Parent.Name + "/" + (string)shape.Name + "/" + fixIndex;
					// Keying on parent name, shape name and position keeps the same spot from
					// being fixed twice in a row.
					if (fixKey != lastFixKey) {
						var characters = textRange.Characters(Units(text.Substring(0, fixIndex), utf16) + 1, Units(fix.Old, utf16));
						if ((string)characters.Text == fix.Old) {
							characters.Text = fix.New;
							lastFixKey = fixKey;
							try {
								// Puts the caret back at its offset from before the replacement;
								// selection failures are ignored.
								textRange.Characters(index + 1, 0).Select();
							} catch { }
						}
					}
				}
			}
		}
    }
}
