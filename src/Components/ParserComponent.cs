/*
 * Host entry points for parsing. ParseFile accepts only files with an .xml extension, compared
 * without regard to case, and hands the real work to AndroidParser. GetTargetPathRule and
 * QueryTargetPath together build each target file's path inside an Android values-<language>
 * folder.
 */
using System;
using System.IO;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;

namespace DnAndroidParser.Components
{
    public class ParserComponent : Parser
    {
        #region [Methods]
        public override int GetCustomParserData(ref CPAICustomParserData parserData)
        {
            parserData.FileExt = "xml";
            parserData.FileDesc = Strings.strFileDesc;
            return 0;
        }

        public override long ParseFile(string filename, enmParsingTypes action, CPAICustomFile customFile)
        {
            // quick-exit part
            string fileExt = Path.GetExtension(filename);
            if (fileExt == null || !fileExt.Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
            {
                // Non-XML files are turned away: verification gets its own return code, and every
                // other action returns 0 without touching the file.
                if (action == enmParsingTypes.eVerifyParsability) return 2147745964L;

                return 0;
            }

            AndroidParser parser = new AndroidParser(filename, action, customFile);

            // file suggestion part
            customFile.SuggestTargetPathRule(TargetFilePath.AndroidStrings);

            switch (action)
            {
                case enmParsingTypes.eVerifyParsability:
                    // Verification needs only the extension check and the constructor, which
                    // returns early for this action; the file contents are not read.
                    return 2147745962L;
                case enmParsingTypes.eCreateFile:
                case enmParsingTypes.eImportTranslations:
                case enmParsingTypes.eGenerateTarget:
                case enmParsingTypes.eUpdateExistingFile:
                    try
                    {
                        parser.ParseFile();
                    }
                    catch (FileCheckFailedException)
                    {
                        // AddInComponent.GetErrorText turns this code into a message.
                        return Constants.FileCheckFailed;
                    }
                    return 0;
            }

            return 0;
        }

        public override int GetTargetPathRule(int index, ref string name, ref string desc, ref string path)
        {
            switch (index)
            {
                // generate target file suggestion
                case TargetFilePath.AndroidStrings:
                    // QueryTargetPath returns a path with no extension; this rule adds .xml after
                    // the <QueryAddIn> placeholder.
                    path = "<SrcDir>|<QueryAddIn>.xml";
                    name = Strings.strAndroidStringsParserName;
                    desc = Strings.strAndroidStringsParserDesc;
                    break;
                default:
                    return -1;
            }

            return 0;
        }

        public override int QueryTargetPath(string par, string projectpath, string srcpath, int langid, ref string result)
        {
            string srcfile_namenoext = Path.GetFileNameWithoutExtension(srcpath);
            string srcfile_directory = Path.GetDirectoryName(srcpath);
            string dirname = Path.GetFileName(srcfile_directory);

            // When the source sits in a values or values-* folder, the result starts with \.. so
            // the new folder becomes a sibling of it rather than a subfolder.
            string endDirName = dirname != null && (dirname == "values" || dirname.StartsWith("values-") ) ? @"\.." : string.Empty;

            // get language code
            string langCode;
            try
            {
                langCode = AddInComponent.StaticApplicationTools.GetLangCode(langid, LanguageCodeTypes.vLanguageCode_Xml4Loc);
            }
            catch (Exception)
            {
                base.ApplicationTools.WriteLog("Passolo API cannot retrieve language code for Language Id = " + langid, ATLogType.AT_LOG_WARNING);
                // A failed lookup falls back to a fixed code, which gives a values-unidentified
                // folder.
                langCode = "unidentified";
            }

            string[] splittedLangCode = langCode.Split('-');
            bool isRegionSpecified = splittedLangCode.Length == 2;
            // Example: srcpath res\values\strings.xml with code de-AT gives
            // \..\values-de-rAT\strings, and code fr gives \..\values-fr\strings. A code with more
            // than one hyphen is used whole after values-.
            string endDir = isRegionSpecified ? string.Format("values-{0}-r{1}", splittedLangCode[0], splittedLangCode[1]) : string.Format("values-{0}", langCode);
            
            // file name becomes "values-<LanguageCode>\<SrcFileName>"
            result = endDirName + @"\" + endDir + @"\" + srcfile_namenoext;

            return 0;
        }
        #endregion
    }
}
