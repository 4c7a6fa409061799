/*
 * Helpers the parser leans on: the plural categories a target language uses, a check for an
 * apostrophe with no backslash before it, and copying where an XML element's text starts into a
 * token's highlight properties. The plural table is looked up by the two-letter language of a
 * Windows language id, with "one other" for any language it does not list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Pass.AddIn.Core;

namespace DnAndroidParser
{
    internal static class Extensions
    {
        /// <summary>
        /// CLDR cardinal plural categories by two-letter language; any other has "one, other".
        /// </summary>
        private static readonly Dictionary<string, string> PluralForms = new Dictionary<string, string>
        {
            { "ja zh ko vi th id", "other" },
            { "ru uk be pl cs sk lt", "one few many other" },
            { "fr es it pt ca", "one many other" },
            { "ro hr sr bs", "one few other" },
            { "he", "one two other" },
            { "sl", "one two few other" },
            { "lv", "zero one other" },
            { "ar", "zero one two few many other" }
        };

        /// <summary>
        /// The plural categories of a Windows language id's language.
        /// </summary>
        internal static List<string> GetPluralisationFormsList(this int languageId)
        {
            // An id with no culture makes CultureInfo throw an ArgumentException; the null
            // language then matches no key, so the list falls back to one and other.
            string language;
            try
            {
                language = new CultureInfo(languageId).TwoLetterISOLanguageName;
            }
            catch (ArgumentException)
            {
                language = null;
            }

            // Each key lists languages split by spaces, so 1049 gives ru, found in the second key,
            // and yields one, few, many, other; 1033 gives en, found in no key, and yields one,
            // other.
            string forms = PluralForms.FirstOrDefault(entry => entry.Key.Split(' ').Contains(language)).Value ?? "one other";
            return forms.Split(' ').ToList();
        }

        internal static bool ContainsUnescapedApostrophe(this string text)
        {
            // True for Don't and false for Don\'t; an apostrophe at the very start of the text
            // counts as unescaped.
            return Regex.IsMatch(text, @"(?<!\\)'");
        }

        /// <summary>
        /// Line and Column of where the element's text starts in the source, and its length.
        /// </summary>
        internal static void SetHighlightInfo(this CPAIToken token, XElement element)
        {
            if (element == null) return;

            // The first text node's position makes the column point at the text rather than at the
            // tag; an element with no text node falls back to the element's own position.
            IXmlLineInfo lineInfo = (IXmlLineInfo)element.Nodes().OfType<XText>().FirstOrDefault() ?? element;
            token.SetProperty(HighlightInfo.Line, lineInfo.LineNumber);
            token.SetProperty(HighlightInfo.Column, lineInfo.LinePosition);
            // The length is taken from Value, all descendant text joined after XML decoding, so it
            // can differ from the span the text takes in the raw file.
            token.SetProperty(HighlightInfo.Length, element.Value.Length);
        }
    }
}
