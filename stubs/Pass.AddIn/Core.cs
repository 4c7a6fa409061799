// Stand-in for the host program's add-in API (Pass.AddIn.Core): the host is not rebuilt here.
// Written from the add-in's calls alone, with only the members it calls; see README.md.
using System;
using System.Collections.Generic;

namespace Pass.AddIn.Core
{
    public enum AddinType { CustomParser }

    public enum ATLogType { AT_LOG_ERROR, AT_LOG_WARNING }

    public enum LanguageCodeTypes { vLanguageCode_Xml4Loc }

    public enum enmParsingTypes { eVerifyParsability, eCreateFile, eImportTranslations, eGenerateTarget, eUpdateExistingFile }

    public enum CustFileProperty { SourceLanguageId, TargetLanguageId }

    public enum PropSelectionType { IdentValue, FinalValue }

    public enum enmResourceProperties { }

    public enum enmTokenProperties { Key, SourceText, CommentString }

    public enum PropertyTypeDefinitions { String }

    public enum ResourceDisplayType { Text }

    [Flags]
    public enum ResourceDisplayFlags { CanHighlight = 1, CanSaveShot = 2 }

    public class CPAIInit
    {
        public string Ident, Name, ReferFile, InfoText;
        public AddinType Type;
    }

    public class CPAIAddIn { }

    public class CPAICustomParserData
    {
        public string FileExt, FileDesc;
    }

    public class CPAIResourceDisplay
    {
        public string Name, Ident;
        public int ID;
        public ResourceDisplayType Type;
        public ResourceDisplayFlags Flags;
    }

    /// <summary>What the add-in sets for each custom property, kept by the property's index.</summary>
    public class CPAIPropertyDefinitions
    {
        public readonly Dictionary<int, string> Prompts = new Dictionary<int, string>();
        public readonly Dictionary<int, PropertyTypeDefinitions> Types = new Dictionary<int, PropertyTypeDefinitions>();
        public readonly Dictionary<int, int> Flags = new Dictionary<int, int>();

        public void SetPrompt(int index, string prompt) { Prompts[index] = prompt; }
        public void SetType(int index, PropertyTypeDefinitions type) { Types[index] = type; }
        public void SetFlags(int index, int flags) { Flags[index] = flags; }
    }

    public interface IPAINetStandardResourceInfo
    {
        int GetData(ref string filepath, ref bool bTemporary);
        int GetTokenTextPosition(CPAIToken token, ref int line, ref int col, ref int len);
        int Destroy();
        int GetType();
    }

    public class CPAIApplicationTools
    {
        /// <summary>The lines written to the host's log, in order.</summary>
        public readonly List<string> Log = new List<string>();

        /// <summary>The culture name of a Windows language id; an unknown id throws.</summary>
        public string GetLangCode(int langId, LanguageCodeTypes type)
        {
            return new System.Globalization.CultureInfo(langId).Name;
        }

        public void WriteLog(string message, ATLogType type)
        {
            string line = type + ": " + message;
            Log.Add(line);
            Console.Error.WriteLine(line);
        }
    }
}
