// The host's part, done through the stand-in of the host's add-in API in stubs/: loads
// DnAndroidParser.dll and runs each of its jobs on one source file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;

namespace DnAndroidParser.Example
{
    /// <summary>
    /// Drives the add-in the way a host would: registration and parser data, then icons, then one
    /// ParseFile job at a time on the same source. Each job gets a fresh custom file. The static
    /// fields carry the components, the tools whose Log NewFile drains, and the paths and language
    /// ids that every job shares.
    /// </summary>
    internal class Program
    {
        private static AddInComponent _addIn;
        private static CPAIApplicationTools _tools;
        private static string _source, _target;
        private static int _sourceId, _targetId;

        private static int Main(string[] args)
        {
            // Exactly five arguments are needed; exit code 2 marks a usage error, 1 a job that
            // failed with a known error, and 0 success.
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: mono DnAndroidParser.Example.exe SOURCE.xml SOURCE_LANGID TARGET_LANGID TRANSLATIONS.txt TARGET.xml");
                return 2;
            }
            _source = args[0];
            _target = args[4];
            // The ids are Windows language ids, such as 1033, and int.Parse throws on one that is
            // not a decimal number.
            _sourceId = int.Parse(args[1]);
            _targetId = int.Parse(args[2]);
            // Each line is split at its first tab only, so a text may hold further tabs, and a
            // line with no tab is dropped. A key may repeat: the custom file queues its texts, and
            // tokens that share the key, such as the items of a string-array, take them in order.
            List<KeyValuePair<string, string>> translations = File.ReadAllLines(args[3])
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => new KeyValuePair<string, string>(parts[0], parts[1]))
                .ToList();

            _tools = new CPAIApplicationTools();
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DnAndroidParser.dll");
            // Builds one instance of each exported component class of the add-in and hands each
            // the same tools, whose Log collects what the add-in writes.
            _addIn = new AddInComponent(Assembly.LoadFrom(dll), _tools, new CPAIAddIn());

            // 1. registration, parser data and target path rule
            CPAIInit init = new CPAIInit();
            // Initialize must come first, because the add-in keeps these tools for the log writes
            // that any later call may make.
            _addIn.AddIn.Initialize(init, _tools, _addIn.PAIAddIn);
            Console.WriteLine("Add-in: {0} | {1} | {2} | {3} | {4}", init.Ident, init.Name, init.Type, init.ReferFile, init.InfoText);
            CPAICustomParserData parserData = new CPAICustomParserData();
            _addIn.Parser.GetCustomParserData(ref parserData);
            Console.WriteLine("Parser data: {0} | {1}", parserData.FileExt, parserData.FileDesc);
            string ruleName = null, ruleDesc = null, rulePath = null;
            // Only rule index 0 exists; a higher index returns -1 and leaves the three strings
            // unset.
            _addIn.Parser.GetTargetPathRule(0, ref ruleName, ref ruleDesc, ref rulePath);
            Console.WriteLine("Target path rule 0: {0} | {1} | {2}", rulePath, ruleName, ruleDesc);

            // 2. icons
            foreach (string id in new[] { "Android", "OldJava", "NewJava" })
            {
                // A non-zero handle means the add-in knows the icon id; an unknown id gives
                // IntPtr.Zero.
                Console.WriteLine("Icon {0}: small {1}, large {2}", id,
                    _addIn.AddIn.GetIconHandle(id, false) != IntPtr.Zero, _addIn.AddIn.GetIconHandle(id, true) != IntPtr.Zero);
            }

            // 3. verify and create
            NewFile(enmParsingTypes.eVerifyParsability, null);
            // Create registers the resource but adds no token, so the printed count is expected to
            // be 0.
            CPAICustomFile created = NewFile(enmParsingTypes.eCreateFile, null);
            Console.WriteLine("Tokens after create: {0}", created.Resources.Values.Sum(resource => resource.Tokens.Count));

            // 4. import, with each token's position in the source display
            CPAICustomFile imported = NewFile(enmParsingTypes.eImportTranslations, null);
            // A null file means the job returned a code that GetErrorText could explain, and the
            // run ends with exit code 1.
            if (imported == null) return 1;
            // Single throws unless the job registered exactly one resource.
            CPAIResource strings = imported.Resources.Values.Single();
            List<CPAIResourceDisplay> displays = new List<CPAIResourceDisplay>();
            _addIn.ResourceDisplays.GetResourceDisplays(strings, ref displays);
            // The first display is the source view; its info object maps tokens to places in the
            // copy it hands out.
            IPAINetStandardResourceInfo display = _addIn.ResourceDisplays.GetStandardResourceInfo(strings, displays[0].ID);
            foreach (CPAIToken token in strings.Tokens)
            {
                int line = 0, column = 0, length = 0;
                // The position is in that copy. A token with no element in the source, such as a
                // plural category the source lacks, gets -1 for all three values.
                display.GetTokenTextPosition(token, ref line, ref column, ref length);
                Console.WriteLine("Token {0} = \"{1}\" | comment: {2} | line {3}, column {4}, length {5}",
                    token.GetProperty(enmTokenProperties.Key, PropSelectionType.IdentValue),
                    token.GetProperty(enmTokenProperties.SourceText, PropSelectionType.IdentValue),
                    token.GetProperty(enmTokenProperties.CommentString, PropSelectionType.IdentValue), line, column, length);
            }
            string copy = null;
            bool temporary = false;
            // A return of 0 means a copy path was set; temporary tells that the copy is the
            // caller's to delete.
            if (display.GetData(ref copy, ref temporary) == 0)
            {
                Console.WriteLine("Display {0} data: {1} (temporary: {2})", displays[0].Name, copy, temporary);
                Console.WriteLine(File.ReadAllText(copy));
            }
            // Every custom property name that any token carries, each once; a name's index in this
            // array is the index its definitions are kept under.
            object[] names = strings.Tokens.SelectMany(token => token.CustomPropertyNames).Distinct().ToArray<object>();
            CPAIPropertyDefinitions definitions = new CPAIPropertyDefinitions();
            _addIn.CustomProperties.GetPropertyDefinitions(names, definitions);
            foreach (int index in definitions.Prompts.Keys)
            {
                Console.WriteLine("Property {0}: {1}, flags {2}", definitions.Prompts[index], definitions.Types[index], definitions.Flags[index]);
            }

            // 5. target path
            string targetPath = null;
            // Only the source path and the target language id are passed; the result is relative
            // to the source's folder, as in \..\values-pt-rBR\strings for a source in res/values.
            _addIn.Parser.QueryTargetPath(null, null, _source, _targetId, ref targetPath);
            Console.WriteLine("Target path: {0}", targetPath);

            // 6. generate the target
            if (NewFile(enmParsingTypes.eGenerateTarget, translations) == null) return 1;
            Console.WriteLine("Target file {0}:", _target);
            Console.WriteLine(File.ReadAllText(_target));
            return 0;
        }

        /// <summary>
        /// Parses the source as a new custom file; prints the code, the lines it wrote to the log
        /// and, for an error, its text (null then).
        /// </summary>
        private static CPAICustomFile NewFile(enmParsingTypes action, List<KeyValuePair<string, string>> translations)
        {
            // A new custom file per job keeps resources and tokens from carrying over between
            // jobs; a null list becomes an empty one.
            CPAICustomFile file = new CPAICustomFile(_source, _sourceId, _targetId, _target, translations ?? new List<KeyValuePair<string, string>>());
            long code = _addIn.Parser.ParseFile(_source, action, file);
            Console.WriteLine("{0}: {1}", action, code);
            // Clearing the log after each job limits the printed lines to those the current job
            // wrote.
            _tools.Log.ForEach(line => Console.WriteLine("Log: " + line));
            _tools.Log.Clear();
            string text = null;
            // A non-zero code whose text GetErrorText does not know (a non-zero return) still
            // hands back the file, so the caller goes on.
            if (code != 0 && _addIn.AddIn.GetErrorText(code, ref text) == 0)
            {
                Console.WriteLine("Error: {0}", text);
                return null;
            }
            return file;
        }
    }
}
