/*
 * Applies case changes and digit conversions to PowerPoint text. Each method picks one string
 * transform and hands it to TransformKeepingRuns for every target text range: case transforms go
 * in its second argument, digit transforms in its third.
 */
using System;
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        // Case change / Text operations
        public void ChangeCase(string mode)
        {
            Func<string, string> transform;
            switch (mode)
            {
                case "upper": transform = AdlamText.Upper; break;
                case "lower": transform = AdlamText.Lower; break;
                // Lowercases first, so CapitalizeWords always starts from lowercase text.
                case "capWords": transform = t => AdlamText.CapitalizeWords(AdlamText.Lower(t)); break;
                // Any other mode, including null or an unrecognized string, falls back to sentence
                // case.
                default: transform = AdlamText.SentenceCase; break;
            }
            foreach (dynamic tr in SelectedTexts(true))
                TransformKeepingRuns(tr, transform, null);
        }

        public void ConvertDigits(bool toAdlam)
        {
            Func<string, string> transform = toAdlam ? (Func<string, string>)AdlamText.LatinDigitsToAdlam : AdlamText.AdlamDigitsToLatin;
            List<object> textRanges = SelectedTexts(true);
            // When nothing is selected, the conversion covers every text range of the active
            // presentation. If there is no active presentation, the loop does nothing.
            if (textRanges.Count == 0)
            {
                dynamic pres = ActivePresentation();
                if (pres != null) textRanges = new List<object>(TextRanges(pres));
            }
            foreach (dynamic tr in textRanges)
                TransformKeepingRuns(tr, null, transform);
        }
    }
}
