/*
 * Holds the add-in's label and message texts in a fixed table and looks one up by key in the
 * language the user chose. A key is either a ribbon control id or a message key. The language is
 * read from Settings.Language on every lookup, which is a registry read, so a change of language
 * shows on the next call with nothing cached here. Unknown keys come back as themselves, so a
 * missing text shows up as its key instead of failing.
 */
using System;
using System.Collections.Generic;

namespace AdlamOffice
{
    // Ribbon labels and messages, in English and French; Settings.Language picks one.
    public static class Labels
    {
        // The languages' names, in the order of Settings.LanguageCodes.
        public static readonly string[] Languages = { "English", "Français" };

        /// <summary>
        /// Each entry holds one text per language, in the order of Settings.LanguageCodes: index 0
        /// is English and index 1 is French. An array shorter than LanguageCodes would make Get
        /// throw IndexOutOfRangeException for the later languages. Texts containing {0} are format
        /// strings: Get returns them with the placeholder unfilled, and the caller substitutes the
        /// value. The dictionary uses the default comparer, which is ordinal and case-sensitive, so
        /// "Bold" does not find "bold".
        /// </summary>
        private static readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>
        {
            { "tab", new[] { "ADLaM", "ADLaM" } },
            { "grpMode", new[] { "Mode", "Mode" } },
            { "mode", new[] { "ADLaM Mode", "Mode ADLaM" } },
            { "font", new[] { "Font", "Police" } },
            { "lang", new[] { "Language", "Langue" } },
            { "rtlPara", new[] { "Right to Left", "De droite à gauche" } },
            { "ltrPara", new[] { "Left to Right", "De gauche à droite" } },
            { "makeDefault", new[] { "Make Default", "Par défaut" } },
            { "grpFormat", new[] { "Format", "Format" } },
            { "bold", new[] { "Bold", "Gras" } },
            { "italic", new[] { "Italic", "Italique" } },
            { "underline", new[] { "Underline", "Souligné" } },
            { "fontColor", new[] { "Font Color", "Couleur de police" } },
            { "grpCase", new[] { "Case", "Casse" } },
            { "upper", new[] { "UPPERCASE", "MAJUSCULES" } },
            { "lower", new[] { "lowercase", "minuscules" } },
            { "capWords", new[] { "Capitalize Each Word", "Majuscule À Chaque Mot" } },
            { "sentence", new[] { "Sentence case", "Majuscule en début de phrase" } },
            { "autoCap", new[] { "Auto Capital", "Majuscules automatiques" } },
            { "addCapital", new[] { "Add Capital Word", "Ajouter un nom propre" } },
            { "grpDigits", new[] { "Digits", "Chiffres" } },
            { "toAdlam", new[] { "To ADLaM Digits", "En chiffres ADLaM" } },
            { "toLatin", new[] { "To Latin Digits", "En chiffres latins" } },
            { "numpad", new[] { "Numpad ADLaM Digits", "Pavé numérique ADLaM" } },
            { "convertEntry", new[] { "Convert on Entry", "Convertir à la saisie" } },
            { "fnHelp", new[] { "Function Help", "Aide des fonctions" } },
            { "grpNumbers", new[] { "Numbers", "Numéros" } },
            { "pageNum", new[] { "Page Number", "Numéro de page" } },
            { "pageNumFooter", new[] { "In Footer", "En pied de page" } },
            { "pageXofYFooter", new[] { "Page X of Y in Footer", "Page X sur Y en pied de page" } },
            { "pageNumHeader", new[] { "In Header", "En en-tête" } },
            { "pageNumHere", new[] { "At Cursor", "Au curseur" } },
            { "pageFont", new[] { "Number Font", "Police des numéros" } },
            { "slideNum", new[] { "Slide Numbers", "Numéros de diapositive" } },
            { "list", new[] { "Numbered List", "Liste numérotée" } },
            { "listDot", new[] { "1. 2. 3.", "1. 2. 3." } },
            { "listParen", new[] { "1) 2) 3)", "1) 2) 3)" } },
            { "listMulti", new[] { "Multilevel 1.1.", "Multiniveau 1.1." } },
            { "listNone", new[] { "No Numbering", "Sans numérotation" } },
            { "renumber", new[] { "Renumber", "Renuméroter" } },
            { "indent", new[] { "Increase Level", "Niveau inférieur" } },
            { "outdent", new[] { "Decrease Level", "Niveau supérieur" } },
            { "toc", new[] { "Table of Contents", "Table des matières" } },
            { "grpFix", new[] { "Display", "Affichage" } },
            { "fix", new[] { "Fix Display", "Corriger l'affichage" } },
            { "legacy", new[] { "Legacy Marks", "Marques anciennes" } },
            { "grpHelp", new[] { "Help", "Aide" } },
            { "help", new[] { "Help", "Aide" } },
            { "selectWord", new[] { "Select one word first.", "Sélectionnez d'abord un seul mot." } },
            { "capitalAdded", new[] { "\"{0}\" was added to the capitalized words.", "« {0} » a été ajouté aux mots en majuscule." } },
            { "capitalKnown", new[] { "\"{0}\" is already in the capitalized words.", "« {0} » figure déjà parmi les mots en majuscule." } },
            { "fontMissing", new[] { "The font \"{0}\" is not installed on this computer.", "La police « {0} » n'est pas installée sur cet ordinateur." } },
            { "confirmDefault", new[] { "Make {0} and right-to-left the default for new documents?", "Faire de {0} et de la direction de droite à gauche la valeur par défaut des nouveaux documents ?" } },
            { "tocEmpty", new[] { "No headings were found for the table of contents. Use the Heading 1 to 3 styles.", "Aucun titre trouvé pour la table des matières. Utilisez les styles Titre 1 à 3." } },
            { "error", new[] { "The command failed: {0}", "La commande a échoué : {0}" } },
            { "helpWord", new[] { "ADLaM for Word: turn on ADLaM Mode for right-to-left text in the ADLaM font. The buttons change case, convert digits, insert page numbers, numbered lists and a table of contents, and fix the display of ADLaM text. While typing, sentences get capitals and the numeric keypad types ADLaM digits.",
                "ADLaM pour Word : activez le mode ADLaM pour écrire de droite à gauche dans la police ADLaM. Les boutons changent la casse, convertissent les chiffres, insèrent les numéros de page, les listes numérotées et une table des matières, et corrigent l'affichage du texte ADLaM. À la saisie, les phrases prennent une majuscule et le pavé numérique tape des chiffres ADLaM." } },
            { "helpExcel", new[] { "ADLaM for Excel: turn on ADLaM Mode for right-to-left sheets in the ADLaM font. The buttons change case and convert digits in the selected cells; with Convert on Entry, numbers typed become ADLaM digits.",
                "ADLaM pour Excel : activez le mode ADLaM pour des feuilles de droite à gauche dans la police ADLaM. Les boutons changent la casse et convertissent les chiffres des cellules sélectionnées ; avec Convertir à la saisie, les nombres tapés deviennent des chiffres ADLaM." } },
            { "helpPowerPoint", new[] { "ADLaM for PowerPoint: turn on ADLaM Mode for right-to-left text in the ADLaM font. The buttons change case, convert digits, show slide numbers, number lists and fix the display of ADLaM text.",
                "ADLaM pour PowerPoint : activez le mode ADLaM pour écrire de droite à gauche dans la police ADLaM. Les boutons changent la casse, convertissent les chiffres, affichent les numéros de diapositive, numérotent les listes et corrigent l'affichage du texte ADLaM." } },
        };

        // The text of a ribbon id or message key in the chosen language; the key itself when unknown.
        public static string Get(string id)
        {
            string[] t;
            // A null id gives the empty string, and an id not in the table gives itself, so
            // Get("xyz") returns "xyz".
            if (id == null || !texts.TryGetValue(id, out t)) return id ?? string.Empty;
            // The stored code is searched for case-sensitively in LanguageCodes. A code not listed
            // there, such as "de" or "FR" written to the registry, gives -1.
            int lang = Array.IndexOf(Settings.LanguageCodes, Settings.Language);
            // -1 falls back to English at index 0; with Language "fr" the index is 1, so
            // Get("bold") returns "Gras".
            return t[lang < 0 ? 0 : lang];
        }
    }
}
