/*
 * Runs the add-in end to end as a host would. Each test builds the components from the add-in's
 * assembly, initializes them with fresh tools and writes a strings.xml under a temporary
 * res/values folder. It then runs one or more ParseFile jobs or other component calls and checks
 * the returned codes, the tokens, the generated target XML and the lines in the tools' log.
 * Helpers wrap the source in an XML declaration and a <resources> root, build custom files from
 * key=text pairs and filter the log by type. Parallel runs are turned off because each test's
 * Initialize replaces the tools the add-in keeps statically.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;
using Xunit;

// The add-in keeps the host's application tools in a static property.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DnAndroidParser.Tests
{
    /// <summary>
    /// Goes through the add-in's components as the host joins them: the framework's
    /// AddInComponent made for the add-in's assembly, Initialize first, then the calls.
    /// </summary>
    public class AddInTests : IDisposable
    {
        /// <summary>
        /// The code ParseFile returns for every kind of failed source check; GetErrorText must know
        /// it.
        /// </summary>
        private const long FileCheckFailed = 0x80040136;

        /// <summary>
        /// Each test instance has its own tools, so Log holds only the lines that test caused.
        /// </summary>
        private readonly CPAIApplicationTools _tools = new CPAIApplicationTools();
        private readonly CPAIInit _init = new CPAIInit();
        private readonly AddInComponent _host;
        /// <summary>
        /// A random folder per test instance keeps the files of different tests apart; Dispose
        /// removes it with all its contents.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _source;
        private readonly string _target;

        public AddInTests()
        {
            _host = new AddInComponent(typeof(Components.ParserComponent).Assembly, _tools, new CPAIAddIn());
            _host.AddIn.Initialize(_init, _tools, _host.PAIAddIn);
            // Only the folder is created here, so a test that never calls WriteSource parses a
            // file that does not exist.
            _source = Path.Combine(_dir, "res", "values", "strings.xml");
            _target = Path.Combine(_dir, "target.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(_source));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private void WriteSource(string body)
        {
            File.WriteAllText(_source, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resources>\n" + body + "\n</resources>");
        }

        /// <param name="translations">"key=text" each.</param>
        private CPAICustomFile NewFile(int targetId, params string[] translations)
        {
            // Source language 1033 for every file. Each entry is split at its first '=', so a text
            // may contain more, but every entry needs at least one.
            return new CPAICustomFile(_source, 1033, targetId, _target, translations
                .Select(translation => translation.Split(new[] { '=' }, 2))
                .Select(pair => new KeyValuePair<string, string>(pair[0], pair[1])));
        }

        private long ParseFile(CPAICustomFile file, enmParsingTypes action)
        {
            return _host.Parser.ParseFile(_source, action, file);
        }

        /// <summary>
        /// Target 1049 (Russian), and the job must return 0 before the tokens are read.
        /// </summary>
        private List<CPAIToken> Import(enmParsingTypes action = enmParsingTypes.eImportTranslations)
        {
            CPAICustomFile file = NewFile(1049);
            Assert.Equal(0, ParseFile(file, action));
            return file.Resources["Android Strings"].Tokens;
        }

        private XElement Generate(int targetId, params string[] translations)
        {
            // The target is written to _target and read back from disk, so this checks the saved
            // file rather than anything kept in memory.
            Assert.Equal(0, ParseFile(NewFile(targetId, translations), enmParsingTypes.eGenerateTarget));
            return XDocument.Load(_target).Root;
        }

        private static object Get(CPAIToken token, enmTokenProperties property)
        {
            return token.GetProperty(property, PropSelectionType.IdentValue);
        }

        private static string[] Values(XElement parent, string tag)
        {
            return parent.Elements(tag).Select(element => element.Value).ToArray();
        }

        private string[] Warnings()
        {
            // The prefix is the log type's name, which the tools' WriteLog puts ahead of each
            // message.
            return _tools.Log.Where(line => line.StartsWith("AT_LOG_WARNING")).ToArray();
        }

        // Jobs

        [Fact]
        public void Initialize_RegistersTheAddInAndKeepsTheApplicationTools()
        {
            Assert.Equal("Android Resource File Parser", _init.Ident);
            Assert.Equal(AddinType.CustomParser, _init.Type);
            Assert.Equal("DnAndroidParser.dll", _init.ReferFile);
            Assert.False(string.IsNullOrEmpty(_init.Name));
            Assert.False(string.IsNullOrEmpty(_init.InfoText));
            // Initialize must keep the very tools object it was given, because the log helpers of
            // the add-in write through it.
            Assert.Same(_tools, Components.AddInComponent.StaticApplicationTools);
        }

        [Fact]
        public void ParserData_AndTargetPathRule()
        {
            CPAICustomParserData data = new CPAICustomParserData();
            Assert.Equal(0, _host.Parser.GetCustomParserData(ref data));
            Assert.Equal("xml", data.FileExt);
            Assert.False(string.IsNullOrEmpty(data.FileDesc));

            string name = null, desc = null, path = null;
            Assert.Equal(0, _host.Parser.GetTargetPathRule(0, ref name, ref desc, ref path));
            Assert.Equal("<SrcDir>|<QueryAddIn>.xml", path);
            Assert.False(string.IsNullOrEmpty(name));
            Assert.False(string.IsNullOrEmpty(desc));
            // Index 1 returns -1: there is only the one rule.
            Assert.Equal(-1, _host.Parser.GetTargetPathRule(1, ref name, ref desc, ref path));
        }

        [Fact]
        public void VerifyParsability_GoesByTheExtension()
        {
            CPAICustomFile file = NewFile(1049);
            // Both codes are non-zero and differ only by extension; no source was written, so
            // verification goes by the name and never reads the file.
            Assert.Equal(2147745962L, _host.Parser.ParseFile(_source, enmParsingTypes.eVerifyParsability, file));
            Assert.Equal(2147745964L, _host.Parser.ParseFile(Path.ChangeExtension(_source, "txt"), enmParsingTypes.eVerifyParsability, file));
        }

        [Fact]
        public void CreateFile_RegistersTheResourceAndReadsNoToken()
        {
            WriteSource("  <string name=\"hello\">Hello</string>");
            CPAICustomFile file = NewFile(1049);
            Assert.Equal(0, ParseFile(file, enmParsingTypes.eCreateFile));
            Assert.Empty(file.Resources["Android Strings"].Tokens);
            // Create also suggests rule 0 to the custom file.
            Assert.Equal(0, file.TargetPathRule);
        }

        [Theory]
        [InlineData(enmParsingTypes.eImportTranslations)]
        [InlineData(enmParsingTypes.eUpdateExistingFile)]
        public void Import_ReadsStringsArraysAndPluralsIntoTokens(enmParsingTypes action)
        {
            WriteSource(
                "  <!-- Greeting -->\n" +
                "  <string name=\"hello\">Hello</string>\n" +
                "  <string name=\"bad\">Don't</string>\n" +
                "  <string-array name=\"days\">\n    <item>Mon</item>\n    <item>Tue</item>\n  </string-array>\n" +
                "  <plurals name=\"songs\">\n    <item quantity=\"one\">%d song</item>\n    <item quantity=\"other\">%d songs</item>\n  </plurals>");

            // Import and update must produce the same tokens.
            List<CPAIToken> tokens = Import(action);

            // bad is missing because its apostrophe has no backslash; both array items share the
            // key days; a plurals element gets a token for each of all six categories in fixed
            // order, with empty text for those the source lacks.
            Assert.Equal(new object[] { "hello", "days", "days", "songs.zero", "songs.one", "songs.two", "songs.few", "songs.many", "songs.other" },
                tokens.Select(token => Get(token, enmTokenProperties.Key)));
            Assert.Equal(new object[] { "Hello", "Mon", "Tue", "", "%d song", "", "", "", "%d songs" },
                tokens.Select(token => Get(token, enmTokenProperties.SourceText)));
            Assert.Equal(" Greeting ", Get(tokens[0], enmTokenProperties.CommentString));
            Assert.Equal(new object[] { 4, 24, 5 }, new[] { "Line", "Column", "Length" }.Select(name => tokens[0].GetProperty(name, PropSelectionType.IdentValue)));
            // The single warning names the skipped value.
            Assert.Contains("Don't", Assert.Single(Warnings()));
        }

        [Fact]
        public void GenerateTarget_WritesTranslationsBackAndSavesTheTarget()
        {
            WriteSource(
                "  <string name=\"hello\">Hello</string>\n  <color name=\"accent\">#fff</color>\n" +
                "  <plurals name=\"songs\">\n    <item quantity=\"one\">%d song</item>\n    <item quantity=\"other\">%d songs</item>\n  </plurals>");

            // The target 1049 takes one, few, many and other, so few and many are added although
            // the source holds only one and other.
            XElement root = Generate(1049, "hello=Привет", "songs.one=%d песня", "songs.few=%d песни", "songs.many=%d песен", "songs.other=%d песен");

            Assert.Equal(new[] { "Привет" }, Values(root, "string"));
            Assert.Empty(root.Elements("color"));
            // The color element is removed with one warning that names its tag.
            Assert.Contains("<color", Assert.Single(Warnings()));
            // The items come out in the target language's category order.
            Assert.Equal(new[] { "one", "few", "many", "other" }, root.Element("plurals").Elements().Select(item => item.Attribute("quantity").Value));
            Assert.Equal(new[] { "%d песня", "%d песни", "%d песен", "%d песен" }, Values(root.Element("plurals"), "item"));
        }

        [Theory]
        [InlineData(null, "does not exist")]
        [InlineData("not XML", "")]
        [InlineData("<root><string name=\"a\">A</string></root>", "<resources>")]
        [InlineData("<resources/>", "no child elements")]
        public void FailedFileCheck_IsLoggedAndReturnsItsCode(string content, string logged)
        {
            // With null nothing is written, so the file is missing; an empty expected text matches
            // any error line, as unreadable XML need not give a fixed message.
            if (content != null) File.WriteAllText(_source, content);

            Assert.Equal(FileCheckFailed, ParseFile(NewFile(1049), enmParsingTypes.eImportTranslations));

            Assert.Contains(_tools.Log, line => line.StartsWith("AT_LOG_ERROR") && line.Contains(logged));
            string text = null;
            // GetErrorText returns 0 and a text for the file check code, and non-zero for an
            // unknown code such as 1.
            Assert.Equal(0, _host.AddIn.GetErrorText(FileCheckFailed, ref text));
            Assert.False(string.IsNullOrEmpty(text));
            Assert.NotEqual(0, _host.AddIn.GetErrorText(1, ref text));
        }

        [Theory]
        [InlineData("res/values/strings.xml", 1046, @"\..\values-pt-rBR\strings")]
        [InlineData("res/raw/strings.xml", 7, @"\values-de\strings")]
        [InlineData("res/values-fr/strings.xml", 9242, @"\..\values-sr-Latn-RS\strings")]
        [InlineData("res/values/strings.xml", 4660, @"\..\values-unidentified\strings")]
        public void QueryTargetPath_TurnsTheLanguageCodeIntoAnAndroidFolder(string source, int languageId, string expected)
        {
            string result = null;
            // The results show a region written with an r before it (pt-rBR), and a script and
            // region kept as they are (sr-Latn-RS). A source outside a values folder gets no \..\
            // prefix, while a values-fr source still goes up one level.
            Assert.Equal(0, _host.Parser.QueryTargetPath(null, null, source, languageId, ref result));
            Assert.Equal(expected, result);
            // Only an id that yields the unidentified folder must log a warning naming that id.
            Assert.Equal(expected.Contains("unidentified"), _tools.Log.Any(line => line.StartsWith("AT_LOG_WARNING") && line.Contains("4660")));
        }

        [Fact]
        public void PropertyDefinitions_HideThePositionsAndShowTheRestReadOnly()
        {
            CPAIPropertyDefinitions definitions = new CPAIPropertyDefinitions();
            Assert.Equal(0, _host.CustomProperties.GetPropertyDefinitions(new object[] { "Line", "Column", "Length", "Note", "" }, definitions));

            // The three position names get flags 2 and Note gets 1, hidden and read-only by the
            // test's name; the prompt at index 3 is the name itself.
            Assert.Equal(new[] { 2, 2, 2, 1 }, Enumerable.Range(0, 4).Select(index => definitions.Flags[index]));
            Assert.Equal("Note", definitions.Prompts[3]);
            // An empty name at index 4 gets no definition at all.
            Assert.False(definitions.Flags.ContainsKey(4));
        }

        [Fact]
        public void SourceDisplay_HandsAFormattedCopyAndTokenPositions()
        {
            // The source is one line, but the copy is formatted with indentation, so the expected
            // positions refer to the copy.
            WriteSource("<string name=\"hello\">Hello</string><plurals name=\"songs\"><item quantity=\"other\">%d songs</item></plurals>");
            CPAICustomFile file = NewFile(1049);
            Assert.Equal(0, ParseFile(file, enmParsingTypes.eImportTranslations));
            CPAIResource resource = file.Resources["Android Strings"];

            List<CPAIResourceDisplay> displays = new List<CPAIResourceDisplay>();
            _host.ResourceDisplays.GetResourceDisplays(resource, ref displays);
            CPAIResourceDisplay display = Assert.Single(displays);
            Assert.Equal("Source", display.Name);
            IPAINetStandardResourceInfo info = _host.ResourceDisplays.GetStandardResourceInfo(resource, display.ID);

            string copy = null;
            bool temporary = false;
            Assert.Equal(0, info.GetData(ref copy, ref temporary));
            // The copy is temporary, so the caller deletes it, as the test does next.
            Assert.True(temporary);
            Assert.Contains("\n  <string name=\"hello\">Hello</string>", File.ReadAllText(copy));
            File.Delete(copy);

            int line = 0, column = 0, length = 0;
            info.GetTokenTextPosition(resource.Tokens[0], ref line, ref column, ref length);
            Assert.Equal(new[] { 3, 22, 5 }, new[] { line, column, length });
            info.GetTokenTextPosition(resource.Tokens[1], ref line, ref column, ref length);
            // tokens[1] is songs.zero, which has no item in the source, so no position was ever
            // set and all three come back as -1.
            Assert.Equal(new[] { -1, -1, -1 }, new[] { line, column, length });
        }

        [Fact]
        public void IconHandles_ForTheThreeIconsInBothSizes()
        {
            List<IntPtr> handles = new List<IntPtr>();
            foreach (string id in new[] { "Android", "OldJava", "NewJava" })
            {
                handles.Add(_host.AddIn.GetIconHandle(id, false));
                handles.Add(_host.AddIn.GetIconHandle(id, true));
            }
            // An id the add-in does not know gives IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, _host.AddIn.GetIconHandle("Other", true));

            // The host uses the handles later, past a collection.
            GC.Collect();
            // A handle must stay valid after a collection, so the add-in has to keep the Icon
            // objects referenced; each small handle reads 16 wide and each large one 32.
            GC.WaitForPendingFinalizers();
            Assert.Equal(new[] { 16, 32, 16, 32, 16, 32 }, handles.Select(handle => Icon.FromHandle(handle).Width));
        }

        // The rules the jobs rest on

        [Fact]
        public void QuotingStyles_AreReadAndWrittenBackAlike()
        {
            // Three quoting styles, each with and without an escaped newline: plain text,
            // backslash escapes, and a value wrapped in double quotes.
            WriteSource(
                @"<string name=""plain"">It is</string>" +
                @"<string name=""signs"">Don\'t say \""no\""</string>" +
                @"<string name=""quoted"">""Don't""</string>" +
                @"<string name=""plainNewLine"">A\nB</string>" +
                @"<string name=""signsNewLine"">Don\'t\nstop</string>" +
                @"<string name=""quotedNewLine"">""Don't\nstop""</string>");

            Assert.Equal(new object[] { "It is", "Don't say \"no\"", "Don't", "A\nB", "Don't\nstop", "Don't\nstop" },
                Import().Select(token => Get(token, enmTokenProperties.SourceText)));

            // Each translation is written in its source's style: the plain and escape styles put a
            // backslash before an apostrophe or a quote, while the quoted style wraps the text in
            // double quotes and leaves the apostrophe bare. A newline becomes \n in every style.
            XElement root = Generate(1036, "plain=l'a \"b\"", "signs=l'a", "quoted=l'a", "plainNewLine=l'a\nb", "signsNewLine=l'a\nb", "quotedNewLine=l'a\nb");
            Assert.Equal(new[] { @"l\'a \""b\""", @"l\'a", @"""l'a""", @"l\'a\nb", @"l\'a\nb", @"""l'a\nb""" }, Values(root, "string"));
        }

        [Fact]
        public void Comment_BecomesTheNextStringsHintPastSkippedValuesAndArrays()
        {
            WriteSource(
                "<!-- First --><string name=\"bad\">Don't</string><string-array name=\"days\"><item>Mon</item></string-array>" +
                "<string name=\"a\">A</string><string name=\"b\">B</string>");

            List<CPAIToken> tokens = Import();

            // The tokens are days, a and b; the comment skips the unparsed bad string and the
            // array and goes to a, while b gets none.
            Assert.Equal(new object[] { null, " First ", null }, tokens.Select(token => Get(token, enmTokenProperties.CommentString)));
        }

        [Fact]
        public void Generation_DropsTagsTheFormatDoesNotAllow()
        {
            WriteSource(
                "<string name=\"keep\">K</string><string name=\"fixed\" translatable=\"false\">F</string><string>no name</string>" +
                "<dimen name=\"margin\">1dp</dimen>" +
                "<string-array name=\"days\"><item>Mon</item><item product=\"tablet\">Tue</item><entry>Wed</entry></string-array>" +
                "<plurals name=\"songs\"><item quantity=\"one\">o</item><item quantity=\"lots\">l</item><item count=\"few\">c</item><item quantity=\"other\">t</item></plurals>");

            // Target 1033 uses one and other, so no plural category is added or dropped.
            XElement root = Generate(1033);

            Assert.Equal(new[] { "string", "string-array", "plurals" }, root.Elements().Select(element => element.Name.LocalName));
            Assert.Equal(new[] { "K" }, Values(root, "string"));
            Assert.Equal(new[] { "Mon" }, Values(root.Element("string-array"), "item"));
            Assert.Equal(new[] { "o", "t" }, Values(root.Element("plurals"), "item"));
            // Seven removals: the untranslatable string, the nameless string, dimen, the item with
            // a product attribute, entry, the quantity lots and the item with count instead of
            // quantity.
            Assert.Equal(7, Warnings().Length);
        }

        [Fact]
        public void Generation_WarnsOfPluralFormsTheTargetLacksAndAddsThoseItNeedsInOrder()
        {
            WriteSource("<plurals name=\"songs\"><item quantity=\"one\">o</item><item quantity=\"other\">t</item></plurals>");

            XElement japanese = Generate(1041, "songs.other=曲");
            // Japanese (1041) uses only other, so the source's one is removed with a warning.
            Assert.Contains("'one'", Assert.Single(Warnings()));
            Assert.Equal("曲", japanese.Element("plurals").Elements().Single(item => item.Attribute("quantity").Value == "other").Value);

            // Arabic (1025) gets all six categories in order from a source that had two.
            XElement arabic = Generate(1025, "songs.zero=0", "songs.one=1", "songs.two=2", "songs.few=3", "songs.many=4", "songs.other=5");
            Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, Values(arabic.Element("plurals"), "item"));
        }

        [Fact]
        public void SourceDisplay_HandsARawCopyOfAFileThatIsNotValidXml()
        {
            WriteSource("<string name=\"hello\">Hello</string>");
            CPAICustomFile file = NewFile(1049);
            Assert.Equal(0, ParseFile(file, enmParsingTypes.eImportTranslations));
            // The source is broken after the import, so the display cannot format it and hands a
            // raw copy, with one warning.
            File.WriteAllText(_source, "<resources>broken");
            IPAINetStandardResourceInfo info = _host.ResourceDisplays.GetStandardResourceInfo(file.Resources["Android Strings"], 1);

            string copy = null;
            bool temporary = false;
            Assert.Equal(0, info.GetData(ref copy, ref temporary));
            Assert.Equal("<resources>broken", File.ReadAllText(copy));
            File.Delete(copy);
            Assert.Single(Warnings());
        }

        [Fact]
        public void TokenText_SkipsAnApostropheWithAnEscapedNewLineAndReadsALoneQuote()
        {
            // The first string is skipped even though its \n is escaped, because its apostrophe is
            // not; the second holds a lone double quote.
            WriteSource(@"<string name=""bad"">Don't\nstop</string><string name=""quote"">""</string>");

            List<CPAIToken> tokens = Import();

            // Only quote remains, and its text is the double quote itself.
            Assert.Equal("quote", Get(Assert.Single(tokens), enmTokenProperties.Key));
            Assert.Equal("\"", Get(tokens[0], enmTokenProperties.SourceText));
            Assert.Contains("Don't", Assert.Single(Warnings()));
        }
    }
}
