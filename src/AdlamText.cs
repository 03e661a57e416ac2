/*
 * Classifies ADLaM characters by fixed code-point ranges and converts their case with a constant
 * offset, reading UTF-16 text one surrogate pair at a time because every ADLaM character lies
 * above U+FFFF. Title case, sentence case and autocorrect all build on these helpers, and each
 * treats a nun followed by a nasal partner as a single initial group that is uppercased together.
 * StartsSentence, InitialLength and AdlamNameFix combine in LastWordFix for the word before the
 * caret, and in CapitalizeSentenceStarts and FixAdlamNames for whole ranges. Number helpers swap
 * Latin and ADLaM digits, format and parse numbers with the shared DecimalSeparator, and read or
 * build outline numbers such as 1.2. ProperNouns is filled once when the type initializes, from a
 * built-in list plus a text file, and AddProperNoun adds entries to both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace AdlamOffice
{
    /// <summary>
    /// ADLaM script helpers: letters, digits, case conversion, sentence-aware capitalization, and word fixes.
    /// </summary>
    public static class AdlamText
    {
        /// <summary>
        /// The capital and small letter ranges are each 34 code points long and sit next to each
        /// other, so IsLetter can test one span from CapitalFirst to SmallLast.
        /// </summary>
        public const int CapitalFirst = 0x1E900, CapitalLast = 0x1E921;
        public const int SmallFirst = 0x1E922, SmallLast = 0x1E943;
        /// <summary>
        /// This offset equals the size of the capital range, so CapitalFirst + CaseOffset =
        /// SmallFirst (0x1E900 + 0x22 = 0x1E922).
        /// </summary>
        public const int CaseOffset = 0x22;
        /// <summary>
        /// The ten digits are consecutive, so a digit's value is its code point minus DigitZero.
        /// </summary>
        public const int DigitZero = 0x1E950, DigitNine = 0x1E959;
        /// <summary>
        /// These marks open a sentence in ADLaM, so StartsSentence returns true as soon as it
        /// reaches one.
        /// </summary>
        public const int InitialExclamation = 0x1E95E, InitialQuestion = 0x1E95F;
        public const char RLM = '\u200F';
        public const char ListSpace = '\u2003';   // em-space that may follow a list number instead of a tab
        public const int SmallNun = 0x1E932;      // capitalized together with a following nasal partner
        /// <summary>
        /// The script's own name, spelled in ADLaM letters; AdlamNameFix restores this exact casing
        /// when a typed word matches it in everything but case.
        /// </summary>
        public static readonly string NameAdlam = char.ConvertFromUtf32(0x1E925) + char.ConvertFromUtf32(0x1E94B)
            + char.ConvertFromUtf32(0x1E92C) + char.ConvertFromUtf32(0x1E923);
        public const string NameLatin = "ADLaM";

        public static bool IsCapital(int cp) { return cp >= CapitalFirst && cp <= CapitalLast; }
        public static bool IsSmall(int cp) { return cp >= SmallFirst && cp <= SmallLast; }
        public static bool IsLetter(int cp) { return cp >= CapitalFirst && cp <= SmallLast; }
        public static bool IsDigit(int cp) { return cp >= DigitZero && cp <= DigitNine; }
        /// <summary>
        /// The span runs from the first capital letter through the initial question mark, so it
        /// covers letters, marks, digits and both initial marks.
        /// </summary>
        public static bool IsAdlam(int cp) { return cp >= CapitalFirst && cp <= InitialQuestion; }

        public static string FromCodePoint(int cp) { return char.ConvertFromUtf32(cp); }

        /// <summary>Whether the string contains any ADLaM character.</summary>
        public static bool ContainsAdlam(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            // Only surrogate pairs are examined, because no ADLaM code point fits in a single
            // UTF-16 unit; the bound stops before the last unit so s[i + 1] always exists.
            for (int i = 0; i < s.Length - 1; i++)
            {
                if (char.IsHighSurrogate(s[i]) && char.IsLowSurrogate(s[i + 1]))
                    if (IsAdlam(char.ConvertToUtf32(s[i], s[i + 1]))) return true;
            }
            return false;
        }

        /// <summary>
        /// Applies map to each valid surrogate pair and copies every other unit unchanged,
        /// including lone surrogates and all BMP characters.
        /// </summary>
        private static string MapCodePoints(string s, Func<int, int> map)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                {
                    sb.Append(char.ConvertFromUtf32(map(char.ConvertToUtf32(s[i], s[i + 1]))));
                    i++;
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>The letters that pair with a small nun.</summary>
        public static bool IsNasalPartner(int cp)
        {
            // Lower-casing first lets a capital partner match as well, for example after Upper has
            // run.
            int b = ToLower(cp);
            return b == 0x1E923 || b == 0x1E926 || b == 0x1E936 || b == 0x1E93A;
        }

        /// <summary>Length in chars of a word-initial letter group: one letter, or a nun with its nasal partner.</summary>
        public static int InitialLength(string word)
        {
            // Returns 4 only when the first two code points are a nun (either case) and a nasal
            // partner; a single letter, or any word shorter than four units, gives 2.
            if (word.Length >= 4 && char.IsHighSurrogate(word[0]) && char.IsHighSurrogate(word[2])
                && ToLower(char.ConvertToUtf32(word[0], word[1])) == SmallNun && IsNasalPartner(char.ConvertToUtf32(word[2], word[3])))
                return 4;
            return 2;
        }

        /// <summary>Uppercases the word-initial letter group.</summary>
        public static string CapitalizeInitial(string word)
        {
            // Words that do not begin with a high surrogate are returned unchanged, so Latin words
            // are left alone.
            if (string.IsNullOrEmpty(word) || word.Length < 2 || !char.IsHighSurrogate(word[0])) return word;
            int len = InitialLength(word);
            return MapCodePoints(word.Substring(0, len), ToUpper) + word.Substring(len);
        }

        /// <summary>
        /// Non-ADLaM code points pass through unchanged; for example 0x1E922 becomes 0x1E900, while
        /// 'a' stays 'a'.
        /// </summary>
        public static int ToUpper(int cp) { return IsSmall(cp) ? cp - CaseOffset : cp; }
        public static int ToLower(int cp) { return IsCapital(cp) ? cp + CaseOffset : cp; }
        /// <summary>
        /// MapCodePoints handles ADLaM letters, and the invariant culture then handles Latin and
        /// other BMP letters.
        /// </summary>
        public static string Upper(string s) { return MapCodePoints(s, ToUpper).ToUpperInvariant(); }
        public static string Lower(string s) { return MapCodePoints(s, ToLower).ToLowerInvariant(); }

        /// <summary>
        /// This is the set of characters the sentence mode of Capitalize uses to end a sentence; it
        /// differs from IsEndMark and includes line and paragraph breaks.
        /// </summary>
        private static bool IsSentenceEnd(int cp)
        {
            // Latin . ! ?, Arabic question mark, reversed question mark, Arabic full stop,
            // the ADLaM initial marks; line and paragraph breaks end a sentence too.
            return cp == '.' || cp == '!' || cp == '?' || cp == 0x061F || cp == 0x2E2E
                || cp == 0x06D4 || cp == InitialExclamation || cp == InitialQuestion
                || cp == '\r' || cp == '\n' || cp == 0x0B || cp == 0x2029;
        }

        /// <summary>Title Case: uppercase the first letter of each word, lowercase the rest.</summary>
        public static string CapitalizeWords(string s) { return Capitalize(s, false); }
        /// <summary>Sentence case: lowercase everything, then uppercase the first letter of each sentence.</summary>
        public static string SentenceCase(string s) { return Capitalize(Lower(s), true); }

        /// <summary>
        /// In title mode, the first letter of each word is uppercased and every other letter is
        /// lowercased; in sentence mode, only the letter after a sentence end is uppercased and
        /// other letters keep their case, which is why SentenceCase lowercases the whole string
        /// first.
        /// </summary>
        private static string Capitalize(string s, bool sentences)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            // True at the start of the string, so the first letter is always uppercased.
            bool atStart = true;
            for (int i = 0; i < s.Length; i++)
            {
                int cp;
                string text;
                // After a pair, i points at the low surrogate, so any following code point starts
                // at i + 1.
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                { cp = char.ConvertToUtf32(s[i], s[i + 1]); text = s.Substring(i, 2); i++; }
                else { cp = s[i]; text = s[i].ToString(); }
                // Supplementary letters other than ADLaM do not count as letters here.
                bool letter = IsLetter(cp) || (cp < 0x10000 && char.IsLetter((char)cp));
                if (letter)
                {
                    // Only an ADLaM nun can match, because a BMP cp is never equal to SmallNun.
                    if (atStart && ToLower(cp) == SmallNun && i + 2 < s.Length && char.IsHighSurrogate(s[i + 1])
                        && IsNasalPartner(char.ConvertToUtf32(s[i + 1], s[i + 2])))
                    {
                        sb.Append(char.ConvertFromUtf32(ToUpper(cp)))
                          .Append(char.ConvertFromUtf32(ToUpper(char.ConvertToUtf32(s[i + 1], s[i + 2]))));
                        // Advancing i by 2 skips the partner's surrogate pair, because it has
                        // already been appended.
                        i += 2; atStart = false; continue;
                    }
                    // ADLaM letters are cased by offset, and other letters by the invariant
                    // culture.
                    if (atStart) text = IsLetter(cp) ? char.ConvertFromUtf32(ToUpper(cp)) : text.ToUpperInvariant();
                    else if (!sentences) text = IsLetter(cp) ? char.ConvertFromUtf32(ToLower(cp)) : text.ToLowerInvariant();
                    atStart = false;
                }
                else if (sentences)
                {
                    // Spaces and other characters leave atStart as it is, so in "a. b" the 'b'
                    // still becomes 'B'; a mark directly followed by a letter, as in "a.b", also
                    // starts a sentence.
                    if (IsSentenceEnd(cp)) atStart = true;
                }
                else
                {
                    // In title case apostrophes, hyphens and marks do not break a word.
                    bool keepsWord = (cp >= 0x1E944 && cp <= 0x1E94B) || cp == '\'' || cp == 0x2019 || cp == '-'
                        || (cp < 0x10000 && System.Globalization.CharUnicodeInfo.GetUnicodeCategory((char)cp) == System.Globalization.UnicodeCategory.NonSpacingMark);
                    // Any other non-letter, digits included, starts a new word: "x2y" becomes
                    // "X2Y", while "ab-cd" becomes "Ab-cd".
                    if (!keepsWord) atStart = true;
                }
                sb.Append(text);
            }
            return sb.ToString();
        }

        // ---------- AutoCorrect ----------

        private static bool IsOpening(int cp)
        {
            // Spacing, direction marks, quotes and opening brackets that may sit between a
            // sentence end and the next word.
            return cp == ' ' || cp == '\t' || cp == 0x00A0 || cp == 0x200F || cp == 0x200E || cp == 0x061C || cp == 0x202F
                || cp == '"' || cp == '\'' || cp == '(' || cp == '[' || cp == 0x00AB || cp == 0x00BB
                || cp == 0x201C || cp == 0x201D || cp == 0x2018 || cp == 0x2019;
        }

        private static bool IsInitialMark(int cp)
        {
            return cp == InitialExclamation || cp == InitialQuestion || cp == 0x00A1 || cp == 0x00BF;
        }

        private static bool IsEndMark(int cp)
        {
            // Ellipsis and interrobang-style marks count as sentence ends here in addition to the
            // IsSentenceEnd punctuation, but line breaks do not.
            return cp == '.' || cp == '!' || cp == '?' || cp == 0x061F || cp == 0x06D4 || cp == 0x2E2E
                || cp == 0x2026 || cp == 0x203D || cp == 0x2E18 || cp == 0x203C || cp == 0x2047 || cp == 0x2048 || cp == 0x2049;
        }

        /// <summary>Whether the text before a word begins a sentence.</summary>
        public static bool StartsSentence(string before, bool beforeStartsAtParagraph)
        {
            // A numbered paragraph counts as starting at the text after its number, separator and
            // tab or em-space.
            if (beforeStartsAtParagraph)
            {
                int digits = ListPrefixDigitLength(before);
                // digits counts the number's units; the + 2 also skips the separator and the tab
                // or em-space that ListPrefixDigitLength checked.
                if (digits > 0) before = before.Substring(digits + 2);   // skip the list number
            }
            int i = before.Length;
            bool sawOpening = false;
            // Walks backward over opening characters; for "end. " the space is skipped and '.' is
            // an end mark, so the result is true.
            while (i > 0)
            {
                int cp = before[i - 1], len = 1;
                if (char.IsLowSurrogate(before[i - 1]) && i >= 2 && char.IsHighSurrogate(before[i - 2]))
                { cp = char.ConvertToUtf32(before[i - 2], before[i - 1]); len = 2; }
                if (IsInitialMark(cp)) return true;
                // An end mark needs at least one opening character after it: "end." followed
                // directly by the word gives false.
                if (!IsOpening(cp)) return sawOpening && IsEndMark(cp);
                sawOpening = true; i -= len;
            }
            // Text that is empty or made only of opening characters starts a sentence only when it
            // begins a paragraph.
            return beforeStartsAtParagraph;
        }

        /// <summary>Capitalizes the letter group at the start of every sentence in a range.</summary>
        public static string CapitalizeSentenceStarts(string s)
        {
            // Only small ADLaM letters are changed; Latin text passes through unchanged.
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                {
                    int cp = char.ConvertToUtf32(s[i], s[i + 1]);
                    // Built from the output so far, so the check sees the same characters as the
                    // input, with case changes already applied to earlier letters.
                    string before = sb.ToString();   // from the line's start: a line break starts a sentence
                    // The text is cut after the last line break, so each line is judged as if it
                    // started a paragraph, which lets list numbers be skipped.
                    if (IsSmall(cp) && StartsSentence(before.Substring(before.LastIndexOfAny(new[] { '\r', '\n', '\v', '\u2029' }) + 1), true))
                    {
                        // At most four units are taken, which is enough for InitialLength to
                        // detect a nun with its partner.
                        string word = s.Substring(i, Math.Min(4, s.Length - i));
                        int len = InitialLength(word);
                        sb.Append(MapCodePoints(s.Substring(i, len), ToUpper));
                        // len is 2 or 4, and the loop's i++ completes the advance past the whole
                        // group.
                        i += len - 1;
                    }
                    else { sb.Append(char.ConvertFromUtf32(cp)); i++; }
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>Word fixes for a proper noun, or null if the word needs none.</summary>
        public static string AdlamNameFix(string word)
        {
            if (string.IsNullOrEmpty(word)) return null;
            // Only a word that differs from the canonical Latin spelling in case alone is
            // corrected.
            if (word.Length == 5 && word != NameLatin && string.Equals(word, NameLatin, StringComparison.OrdinalIgnoreCase))
                return NameLatin;
            if (word.Length == NameAdlam.Length && word != NameAdlam && Lower(word) == Lower(NameAdlam))
                return NameAdlam;
            // Only the initial letter group is uppercased; the rest of the word keeps the casing
            // that was typed.
            if (ProperNouns.Contains(Lower(word)))
            {
                string fixedWord = CapitalizeInitial(word);
                // Returning null for a word that is already correct lets callers tell a needed
                // change apart from no change.
                return fixedWord != word ? fixedWord : null;
            }
            return null;
        }

        /// <summary>A fix the autocorrect should make to the word just before the caret.</summary>
        public struct WordFix
        {
            /// <summary>
            /// Index is the offset in the text passed to LastWordFix where Old starts; New replaces
            /// exactly the units of Old.
            /// </summary>
            public int Index;
            public string Old, New;
        }

        /// <summary>The last whole word in the text, and the correction to make when typing its last character.</summary>
        public static bool LastWordFix(string before, bool autoCap, out WordFix fix)
        {
            fix = new WordFix();
            int end = before.Length, start, charLen;
            // Trailing spaces and punctuation are skipped, so typing the character after a word
            // triggers the check on that word.
            while (end > 0)      // skip any marks and punctuation before the word
            {
                start = end - 1;
                if (start > 0 && char.IsLowSurrogate(before[start]) && char.IsHighSurrogate(before[start - 1])) start--;
                if (IsWordChar(before, start, out charLen)) break;
                end = start;
            }
            int wordEnd = end;
            // ADLaM marks count as word characters, so a word ending in a mark is still taken
            // whole.
            while (end > 0)      // and the word itself, marks included
            {
                start = end - 1;
                if (start > 0 && char.IsLowSurrogate(before[start]) && char.IsHighSurrogate(before[start - 1])) start--;
                if (!IsWordChar(before, start, out charLen)) break;
                end = start;
            }
            // No word characters were found before the caret.
            if (end == wordEnd) return false;
            string word = before.Substring(end, wordEnd - end);
            // A name correction wins over sentence capitalization and replaces the whole word.
            string corrected = AdlamNameFix(word);
            if (corrected != null) { fix.Index = end; fix.Old = word; fix.New = corrected; return true; }
            if (!autoCap || word.Length < 2 || !char.IsHighSurrogate(word[0])) return false;
            int first = char.ConvertToUtf32(word[0], word[1]);
            // The preceding text is treated as starting a paragraph, so only a list number or
            // empty text before the word counts as a start without an end mark.
            if (!IsSmall(first) || !StartsSentence(before.Substring(0, end), true)) return false;
            int len = InitialLength(word);
            // Only the initial group is replaced; for a nun with its nasal partner, Old is four
            // units long.
            fix.Index = end; fix.Old = word.Substring(0, len); fix.New = MapCodePoints(fix.Old, ToUpper);
            return true;
        }

        /// <summary>Fixes every miscased name in the text.</summary>
        public static string FixAdlamNames(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                int len;
                // For non-word characters, len is 2 for a valid surrogate pair and 1 otherwise, so
                // pairs are never split.
                if (!IsWordChar(s, i, out len)) { sb.Append(s, i, len); i += len; continue; }
                int start = i;
                while (i < s.Length && IsWordChar(s, i, out len)) i += len;
                string word = s.Substring(start, i - start);
                sb.Append(AdlamNameFix(word) ?? word);
            }
            return sb.ToString();
        }

        // ---------- digits, dates and lists ----------

        /// <summary>The decimal separator used by FormatNumber and TryParseNumber.</summary>
        public static string DecimalSeparator = ".";

        /// <summary>
        /// Sets len to the unit length of the character at i, which is 2 for a valid surrogate pair
        /// and 1 otherwise; callers use it to advance.
        /// </summary>
        private static bool IsWordChar(string s, int i, out int len)
        {
            len = 1;
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
            {
                len = 2;
                int cp = char.ConvertToUtf32(s[i], s[i + 1]);
                // ADLaM letters and the marks from 0x1E944 to 0x1E94B count as word characters;
                // other supplementary characters do not.
                return IsLetter(cp) || (cp >= 0x1E944 && cp <= 0x1E94B);
            }
            // For a BMP character, char.IsLetter decides.
            return char.IsLetter(s[i]);
        }

        public static string LatinDigitsToAdlam(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length * 2);
            foreach (char c in s)
            {
                // Each Latin digit maps to DigitZero plus its value; the result is a surrogate
                // pair, so the output can be up to twice as long.
                if (c >= '0' && c <= '9') sb.Append(char.ConvertFromUtf32(DigitZero + (c - '0')));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static string AdlamDigitsToLatin(string s)
        {
            // ADLaM digit 0x1E953 becomes '0' + 3, which is '3'; other code points are unchanged.
            return MapCodePoints(s, cp => IsDigit(cp) ? '0' + (cp - DigitZero) : cp);
        }

        public static string FormatNumber(double value, int decimals)
        {
            // With decimals < 0, up to 15 fractional digits are kept and trailing zeros are
            // dropped; for example, 3.5 with decimals 2 gives "3.50".
            string s = decimals >= 0 ? value.ToString("F" + decimals, CultureInfo.InvariantCulture)
                                     : value.ToString("0.###############", CultureInfo.InvariantCulture);
            // The separator is replaced before digit conversion, so only the digits become ADLaM.
            s = s.Replace(".", DecimalSeparator);
            return LatinDigitsToAdlam(s);
        }

        public static bool TryParseNumber(string s, out double value)
        {
            value = 0;
            if (s == null) return false;
            // Direction marks, spaces and no-break spaces are removed, so bidi-wrapped or grouped
            // input such as "1 000" parses.
            s = AdlamDigitsToLatin(s).Replace("\u200F", string.Empty).Replace("\u200E", string.Empty)
                .Replace("\u061C", string.Empty).Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Trim();
            // The reverse of FormatNumber: the shared separator becomes '.' so the invariant
            // culture can parse it.
            if (DecimalSeparator != ".") s = s.Replace(DecimalSeparator, ".");
            // The Unicode minus sign U+2212 is accepted as a minus.
            s = s.Replace("−", "-");
            if (s.Length == 0) return false;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static int CountAdlamDigits(string s)
        {
            int n = 0;
            // Counts only ADLaM digits, each as one surrogate pair; Latin digits are not counted.
            for (int i = 0; i + 1 < s.Length; i++)
                if (char.IsHighSurrogate(s[i]) && IsDigit(char.ConvertToUtf32(s[i], s[i + 1]))) { n++; i++; }
            return n;
        }

        /// <summary>Length of the outline number at the start of a paragraph, before its separator; 0 if there is none.</summary>
        public static int ListPrefixDigitLength(string paragraphText)
        {
            // Returns the unit length of digit groups joined by single dots, such as 1.2 in ADLaM
            // digits; the separator at that index must be '.' or ')' and be followed by a tab or
            // ListSpace.
            if (string.IsNullOrEmpty(paragraphText)) return 0;
            int i = 0;
            while (true)
            {
                int start = i;
                while (i + 1 < paragraphText.Length && char.IsHighSurrogate(paragraphText[i])
                    && IsDigit(char.ConvertToUtf32(paragraphText[i], paragraphText[i + 1]))) i += 2;
                if (i == start) return 0;
                // A dot followed by another ADLaM digit continues the number, while a dot followed
                // by anything else is taken as the separator.
                if (i + 2 < paragraphText.Length && paragraphText[i] == '.' && char.IsHighSurrogate(paragraphText[i + 1])
                    && IsDigit(char.ConvertToUtf32(paragraphText[i + 1], paragraphText[i + 2]))) { i++; continue; }
                break;
            }
            // A number with no room for both a separator and a following character is not a list
            // prefix.
            if (i + 1 >= paragraphText.Length) return 0;
            char sep = paragraphText[i], after = paragraphText[i + 1];
            if ((sep == '.' || sep == ')') && (after == '\t' || after == ListSpace)) return i;
            return 0;
        }

        public static int ListLevel(string body)
        {
            // An outline body "1.2.3" has two dots, so its level is 3.
            int level = 1;
            foreach (char c in body) if (c == '.') level++;
            return level;
        }

        /// <summary>
        /// Uses counters[1] through counters[level], so counters must have more than level entries;
        /// for example, counters 2 and 3 at level 2 give "2.3" in ADLaM digits.
        /// </summary>
        public static string ListBody(int[] counters, int level)
        {
            var sb = new StringBuilder();
            for (int i = 1; i <= level; i++)
            {
                if (i > 1) sb.Append('.');
                sb.Append(LatinDigitsToAdlam(counters[i].ToString(CultureInfo.InvariantCulture)));
            }
            return sb.ToString();
        }

        public static bool IsEmptyListItem(string paragraphText)
        {
            // An item is empty when nothing but breaks, spaces, RLM or U+0007 follows its number,
            // separator and tab or em-space.
            int prefix = ListPrefixDigitLength(paragraphText);
            if (prefix == 0) return false;
            string rest = paragraphText.Substring(prefix + 2).Trim('\r', '\n', ' ', '\t', '\u00A0', RLM, '\u0007');
            return rest.Length == 0;
        }

        // ---------- protected names ----------

        /// <summary>Lower-cased names whose initial letters AutoCorrect capitalizes.</summary>
        public static readonly HashSet<string> ProperNouns = LoadProperNouns();

        /// <summary>
        /// Runs once, when ProperNouns is initialized.
        /// </summary>
        private static HashSet<string> LoadProperNouns()
        {
            var set = new HashSet<string>();
            string[] builtIn = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            // Entries are stored through Lower, so lookups with Lower(word) match regardless of
            // how the name was cased.
            foreach (string name in builtIn) set.Add(Lower(name));
            try
            {
                string path = Path.Combine(Settings.InstallFolder, "custom-capitals.txt");
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        // A leading U+FEFF byte-order mark is removed, blank lines are ignored,
                        // and lines starting with '#' are comments.
                        string word = line.Trim().TrimStart('\uFEFF');
                        if (word.Length > 0 && word[0] != '#') set.Add(Lower(word));
                    }
            }
            catch { }
            // If reading the file fails, the set keeps only the built-in entries and no error is
            // raised.
            return set;
        }

        /// <summary>Adds a name to the protected list and keeps it for the next session.</summary>
        public static bool AddProperNoun(string word)
        {
            // Trailing and leading punctuation is stripped, so a name selected with a comma or a
            // closing quote is still accepted.
            word = (word ?? string.Empty).Trim().Trim('.', ',', '!', '?', '؟', '⹁', '⸮', ':', ';', '"', '\'', '(', ')');
            if (word.Length == 0 || word.IndexOf(' ') >= 0) return false;
            string key = Lower(word);
            // A name already in the set returns false and is not written to the file a second
            // time.
            if (!ProperNouns.Add(key)) return false;
            try
            {
                string path = Path.Combine(Settings.InstallFolder, "custom-capitals.txt");
                // The name stays in the set even if this write fails, so it still applies for the
                // rest of the session; the loader strips the byte-order mark this encoding may
                // write.
                File.AppendAllText(path, key + "\r\n", new UTF8Encoding(true));
            }
            catch { }
            return true;
        }
    }
}
