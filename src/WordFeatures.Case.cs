namespace AdlamOffice
{
    public partial class WordFeatures
    {
        /// <summary>
        /// Pairs small and capital letters by index, so SmallFirst + i and CapitalFirst + i are the
        /// same letter; toUpper picks which one is searched for and which one replaces it.
        /// </summary>
        private void MapAdlamLetters(dynamic range, bool toUpper)
        {
            string text = (string)(range.Text ?? string.Empty);
            for (int i = 0; i < AdlamText.CaseOffset; i++)
            {
                int small = AdlamText.SmallFirst + i, capital = AdlamText.CapitalFirst + i;
                string fromText = AdlamText.FromCodePoint(toUpper ? small : capital);
                string toText = AdlamText.FromCodePoint(toUpper ? capital : small);
                // Runs a Word find-and-replace only for letters the range holds, which skips a
                // find for each absent letter.
                if (text.Contains(fromText))
                    FindReplace(range, fromText, toText, ReplaceAll);
            }
        }

        public void ChangeCase(string mode)
        {
            // Word's Range.Case affects only letters Word knows, so ADLaM letters are remapped by
            // MapAdlamLetters after it; an unknown mode changes nothing but still opens and closes
            // the undo step.
            dynamic r = TargetRange();
            string text = (string)(r.Text ?? string.Empty);
            var u = BeginUndo("ADLaM Change Case");
            try
            {
                // Screen updating is turned back on in finally, so it is restored even when a step
                // throws.
                app.ScreenUpdating = false;
                bool textual = HasLatinLetters(text);
                switch (mode)
                {
                    case "upper":
                        // Word's case values are 1 upper, 0 lower, 2 title word and 4 title
                        // sentence.
                        if (textual) { try { r.Case = 1; } catch { } }
                        MapAdlamLetters(r, true);
                        break;
                    case "lower":
                        if (textual) { try { r.Case = 0; } catch { } }
                        MapAdlamLetters(r, false);
                        break;
                    case "capWords":
                    case "sentence":
                        if (textual) { try { r.Case = mode == "capWords" ? 2 : 4; } catch { } }
                        // ADLaM letters are first made small, then only the first letters are
                        // raised again.
                        MapAdlamLetters(r, false);
                        CapitalizeFirstLetters(r, mode=="sentence");
                        break;
                }
            }
            finally { app.ScreenUpdating = true; EndUndo(u); }
        }
        private void CapitalizeFirstLetters(dynamic rng, bool sentencesOnly)
        {
            // Starts true so the range's first letter counts as a sentence start, and carries
            // across words.
            bool sentenceStart = true;
            foreach (dynamic w in rng.Words)
            {
                string s = (string)(w.Text ?? string.Empty);
                bool lettered = false;
                for (int i=0;i<s.Length;i++)
                {
                    int cp = s[i];
                    // ADLaM lies above U+FFFF, so a surrogate pair is joined into one code point
                    // and i skips its low half.
                    if (char.IsHighSurrogate(s[i]) && i+1<s.Length) { cp = char.ConvertToUtf32(s[i], s[i+1]); i++; }
                    bool isLetter = AdlamText.IsLetter(cp) || (cp < 65536 && char.IsLetter((char)cp));
                    if (isLetter)
                    {
                        if (!lettered && (sentenceStart || !sentencesOnly) && AdlamText.IsSmall(cp))
                        {
                            FindReplace(w,AdlamText.FromCodePoint(cp),AdlamText.FromCodePoint(AdlamText.ToUpper(cp)),ReplaceOne);
                            // After a capitalised small nun, a small nasal partner right behind it
                            // is capitalised too; i already points at nun's low surrogate, so
                            // s[i+1] starts the next letter.
                            if(cp==AdlamText.SmallNun && i+2<s.Length && char.IsHighSurrogate(s[i+1])){int next=char.ConvertToUtf32(s[i+1],s[i+2]); if(AdlamText.IsNasalPartner(next) && AdlamText.IsSmall(next)) FindReplace(w,AdlamText.FromCodePoint(next),AdlamText.FromCodePoint(AdlamText.ToUpper(next)),ReplaceOne);} 
                        }
                        lettered=true; sentenceStart=false; if(!sentencesOnly) break;
                    }
                    else if(sentencesOnly)
                    {
                        // '\r' ends a Word paragraph and '\v' is a manual line break, so both
                        // start a new sentence.
                        if(cp=='.'||cp=='!'||cp=='?'||cp==0x061F||cp==0x06D4||cp==0x2E2E||
                           cp==AdlamText.InitialExclamation||cp==AdlamText.InitialQuestion||cp=='\r'||cp=='\v') sentenceStart=true;
                    }
                }
            }
        }
    }
}
