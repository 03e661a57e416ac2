/*
 * Checks AdlamText's static rules directly: case mapping, sentence starts, the last-word fix that
 * typing relies on, name fixes, typed list prefixes and number conversion. Cap, Small and Digit
 * build test strings from alphabet positions. The other test classes import them through using
 * static, so every test spells ADLaM text the same way. DecimalSeparator is static state. The
 * number test restores it in a finally block, and the assembly runs one test at a time, so no
 * other test sees the temporary value.
 */
using AdlamOffice;
using Xunit;

namespace AdlamOffice.Tests
{
    // The text rules that the add-in's jobs rest on, through AdlamText as the add-in uses it.
    public class AdlamTextTests
    {
        // ADLaM letters by their place in the alphabet: capital and small.
        internal static string Cap(int i) { return char.ConvertFromUtf32(0x1E900 + i); }
        /// <summary>
        /// Small(i) is the small letter paired with Cap(i); the case tests expect Upper(Small(i))
        /// to give Cap(i) and Lower to give it back.
        /// </summary>
        internal static string Small(int i) { return char.ConvertFromUtf32(0x1E922 + i); }
        /// <summary>
        /// Each Digit is two UTF-16 units, since ConvertFromUtf32 gets a value above 0xFFFF; every
        /// length and index asserted on digit strings counts them that way.
        /// </summary>
        internal static string Digit(int d) { return char.ConvertFromUtf32(0x1E950 + d); }
        /// <summary>
        /// Alphabet positions of the two letters that the tests expect to be capitalized together
        /// when Nun opens a word followed by Daali.
        /// </summary>
        internal const int Nun = 0x10, Daali = 0x01;

        [Fact]
        public void CaseRulesMapAdlamAndLatinAndPairNunWithItsPartner()
        {
            // Two ADLaM small letters then Latin letters, so Upper must map both scripts in one
            // pass and Lower must undo it exactly.
            string word = Small(0) + Small(2) + "ab";
            Assert.Equal(Cap(0) + Cap(2) + "AB", AdlamText.Upper(word));
            Assert.Equal(word, AdlamText.Lower(AdlamText.Upper(word)));
            // CapitalizeWords also lowers the rest of each word: Small(0)+Cap(2) gives
            // Cap(0)+Small(2), and "aB" gives "Ab".
            Assert.Equal(Cap(0) + Small(2) + " Ab", AdlamText.CapitalizeWords(Small(0) + Cap(2) + " aB"));
            string nunWord = Small(Nun) + Small(Daali) + Small(3);
            // Only sentence openers change: the Nun+Daali opener gets two capitals and Small(3)
            // stays small, Cap(4) after ". " stays capital, and Cap(5) in mid-sentence is lowered.
            Assert.Equal(Cap(Nun) + Cap(Daali) + Small(3) + ". " + Cap(4) + " " + Small(5),
                AdlamText.SentenceCase(nunWord + ". " + Cap(4) + " " + Cap(5)));
            // The pairing needs Daali: Nun followed by Small(5) gets a single capital.
            Assert.Equal(Cap(Nun) + Small(5), AdlamText.CapitalizeInitial(Small(Nun) + Small(5)));
        }

        [Fact]
        public void SentenceStartsAfterEndMarksInitialMarksAndListNumbers()
        {
            // Empty preceding text with the flag true counts as a start; the letter-and-space case
            // below shows the flag alone does not make every position a start.
            Assert.True(AdlamText.StartsSentence("", true));
            Assert.True(AdlamText.StartsSentence(Small(1) + ". ", false));
            // The initial question mark marks a start with nothing after it, while a full stop
            // needs a following space.
            Assert.True(AdlamText.StartsSentence(char.ConvertFromUtf32(AdlamText.InitialQuestion), false));
            // A list number ending in an em space counts as a sentence start, so the first word of
            // an item can be capitalized.
            Assert.True(AdlamText.StartsSentence(Digit(1) + ".\u2003", true));
            Assert.False(AdlamText.StartsSentence(Small(1) + " ", true));
            Assert.False(AdlamText.StartsSentence(Small(1) + ".", false));   // no space after the stop
            // Only the opening letter and the letter after ". " are raised; Small(3) after a plain
            // space stays small.
            Assert.Equal(Cap(1) + ". " + Cap(2) + " " + Small(3),
                AdlamText.CapitalizeSentenceStarts(Small(1) + ". " + Small(2) + " " + Small(3)));
        }

        [Fact]
        public void LastWordFixCapitalizesASentenceOpenerOnlyWithAutoCapital()
        {
            AdlamText.WordFix fix;
            // Old and New hold only the changed Nun+Daali pair, not the whole word, so Small(2) is
            // left alone.
            Assert.True(AdlamText.LastWordFix(Small(Nun) + Small(Daali) + Small(2) + " ", true, out fix));
            Assert.Equal(0, fix.Index);
            Assert.Equal(Small(Nun) + Small(Daali), fix.Old);
            Assert.Equal(Cap(Nun) + Cap(Daali), fix.New);
            // With auto-capital off, an opener gets no fix.
            Assert.False(AdlamText.LastWordFix(Small(2) + " ", false, out fix));
            // The last word follows Cap(1) and a space, so it opens no sentence and nothing is
            // fixed.
            Assert.False(AdlamText.LastWordFix(Cap(1) + " " + Small(2) + " ", true, out fix));
            // "x. " is three characters, so the opener sits at index 3, and "!" ends the word as a
            // space does.
            Assert.True(AdlamText.LastWordFix("x. " + Small(2) + "!", true, out fix));
            Assert.Equal(3, fix.Index);
        }

        [Fact]
        public void NameFixesPutAdlamAndKnownNamesRight()
        {
            AdlamText.WordFix fix;
            // Name fixes apply with auto-capital off; "we write " is nine characters, hence index
            // 9.
            Assert.True(AdlamText.LastWordFix("we write adlam ", false, out fix));
            Assert.Equal(9, fix.Index);
            Assert.Equal("ADLaM", fix.New);
            // A name already written right yields null, meaning no fix.
            Assert.Null(AdlamText.AdlamNameFix("ADLaM"));
            // The whole-text fix handles both "Adlam" and "adlam" and keeps the punctuation around
            // them.
            Assert.Equal("the ADLaM script, ADLaM.", AdlamText.FixAdlamNames("the Adlam script, adlam."));
        }

        [Fact]
        public void ListPrefixesNeedDigitsAMarkAndASpaceAndNestByDots()
        {
            // The prefix is Digit(1) "." Digit(2) ")" and an em space. The digits and the inner
            // dot take 2+1+2 = 5 units, and the closing ")" is not counted.
            string nested = Digit(1) + "." + Digit(2) + ")\u2003" + Small(1);
            Assert.Equal(5, AdlamText.ListPrefixDigitLength(nested));
            // The five-unit prefix holds two numbers joined by a dot, hence level 2.
            Assert.Equal(2, AdlamText.ListLevel(nested.Substring(0, 5)));
            Assert.Equal(2, AdlamText.ListPrefixDigitLength(Digit(3) + ".\t" + Small(1)));
            // The mark must be followed by a tab or em space; a plain space gives 0, as do Latin
            // digits and a prefix with no separator.
            Assert.Equal(0, AdlamText.ListPrefixDigitLength(Digit(3) + ". " + Small(1)));
            Assert.Equal(0, AdlamText.ListPrefixDigitLength("3.\t" + Small(1)));
            Assert.Equal(0, AdlamText.ListPrefixDigitLength(Digit(3) + "."));
            // The array has one entry per level, and the entries from index 1 up to the level are
            // joined by dots: {0,12,3,7} at level 2 gives "12.3". Index 0 and the 7 are left out.
            Assert.Equal(Digit(1) + Digit(2) + "." + Digit(3), AdlamText.ListBody(new[] { 0, 12, 3, 7 }, 2));
            // An item that holds only its prefix, a space and the paragraph mark counts as empty.
            Assert.True(AdlamText.IsEmptyListItem(Digit(1) + ".\u2003 \r"));
            Assert.False(AdlamText.IsEmptyListItem(Digit(1) + ".\u2003" + Small(1) + "\r"));
        }

        [Fact]
        public void NumbersFormatAndParseWithTheDecimalSeparator()
        {
            string saved = AdlamText.DecimalSeparator;
            try
            {
                AdlamText.DecimalSeparator = ",";
                // Two decimals pad 12.5 to "12,50", written with the separator set above.
                Assert.Equal(Digit(1) + Digit(2) + "," + Digit(5) + Digit(0), AdlamText.FormatNumber(12.5, 2));
                // With -1, the value keeps its own decimals: 0.25 gives "0,25".
                Assert.Equal(Digit(0) + "," + Digit(2) + Digit(5), AdlamText.FormatNumber(0.25, -1));
                double v;
                Assert.True(AdlamText.TryParseNumber("\u200F" + Digit(1) + "," + Digit(5), out v));
                Assert.Equal(1.5, v);
                // The Unicode minus sign "−", not a hyphen, is accepted as a sign.
                Assert.True(AdlamText.TryParseNumber("−" + Digit(2), out v));
                Assert.Equal(-2, v);
                Assert.False(AdlamText.TryParseNumber(Small(1), out v));
                Assert.Equal("a1b23", AdlamText.AdlamDigitsToLatin("a" + Digit(1) + "b" + Digit(2) + Digit(3)));
                // "x1.23" holds three Latin digits, and only they become ADLaM; the dot is not
                // counted.
                Assert.Equal(3, AdlamText.CountAdlamDigits(AdlamText.LatinDigitsToAdlam("x1.23")));
            }
            finally { AdlamText.DecimalSeparator = saved; }
        }
    }
}
