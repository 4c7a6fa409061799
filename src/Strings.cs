/*
 * Holds every user-facing text of the add-in as constants: the registration and parser
 * descriptions, the errors of the source file check, and the warnings for values and tags that are
 * skipped or removed. The file check errors name a missing file, unreadable XML, a missing or
 * wrong root and an empty root. The warnings carry placeholders for the value, tag, attribute or
 * line concerned.
 */
namespace DnAndroidParser
{
    /// <summary>
    /// The add-in's texts; a {n} placeholder is filled by the string.Format call that uses it.
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// The tests expect the registration ident to equal this text.
        /// </summary>
        internal const string strAddInName = "Android Resource File Parser";
        internal const string strAddInInfo = "Reads the string, string-array and plurals tags of Android string resource files (res/values*/strings.xml) and writes their translations back.";
        internal const string strFileDesc = "Android string resource files";
        /// <summary>
        /// The tests look the parsed resource up under this same name.
        /// </summary>
        internal const string strAndroidStringsParserName = "Android Strings";
        /// <summary>
        /// Describes target path rule 0, whose path the tests expect to be
        /// &lt;SrcDir&gt;|&lt;QueryAddIn&gt;.xml.
        /// </summary>
        internal const string strAndroidStringsParserDesc = "The file of the same name in the values-<language> folder beside the source's values folder.";

        internal const string errFileCheckFailed = "The file is not an Android string resource file; the log tells why.";
        internal const string errSourceFileNull = "No source file is given.";
        internal const string errInexistentFile = "The source file '{0}' does not exist.";
        internal const string errCantExtractXml = "No XML document can be read from the source file.";
        internal const string errRootNull = "The source file has no root element.";
        /// <summary>
        /// The file check test looks for the text &lt;resources&gt; in the logged error.
        /// </summary>
        internal const string errRootNode = "The root element of the source file is not <resources>.";
        internal const string errNoRootChildren = "The <resources> root of the source file has no child elements.";

        /// <summary>
        /// Takes two arguments: the skipped value and its line.
        /// </summary>
        internal const string wrnBadXmlTagValueFormat = "Skipped the value '{0}' at line {1}: it holds an unescaped apostrophe.";
        internal const string wrnIgnoredUnsupportedPluralForm = "Removed the plural form '{0}' at line {1}: the target language does not use it.";
        /// <summary>
        /// Takes two arguments: what was removed and the one tag allowed in its place.
        /// </summary>
        internal const string wrnBadTagName = "Removed {0}: only <{1}> is allowed here.";
        internal const string wrnWrongNumberAttributes = "Removed {0}: it must have exactly {1} attribute(s).";
        /// <summary>
        /// Takes three arguments and uses {1} before {0}, so the caller's argument order differs
        /// from the order in which they are read.
        /// </summary>
        internal const string wrnBadAttributeName = "Removed an item whose {1} '{0}' is not one of: {2}.";
        internal const string wrnAttributeMissing = "Removed {0}: its attribute '{1}' is missing.";
        internal const string wrnUnexpectedTagName = "Removed {0}: only these tags are allowed: {1}.";
    }
}
