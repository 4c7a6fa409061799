// Stand-in for the host program's add-in API (Pass.AddIn.Core): the host is not rebuilt here.
// The host makes one CPAICustomFile per source file and reads back the resources and tokens
// that the parser handles; while generating a target it hands each token its translation.
using System.Collections.Generic;

namespace Pass.AddIn.Core
{
    public class CPAICustomFile
    {
        private const int SourceFileProperty = -2;

        private readonly string _sourceFile;
        private readonly int _sourceLanguageId;
        private readonly int _targetLanguageId;
        private readonly string _targetFile;
        private readonly Dictionary<string, Queue<string>> _translations = new Dictionary<string, Queue<string>>();

        public readonly Dictionary<string, CPAIResource> Resources = new Dictionary<string, CPAIResource>();
        public int TargetPathRule = -1;

        /// <param name="translations">Key and text pairs; tokens that share a key take its texts in order.</param>
        public CPAICustomFile(string sourceFile, int sourceLanguageId, int targetLanguageId, string targetFile,
            IEnumerable<KeyValuePair<string, string>> translations)
        {
            _sourceFile = sourceFile;
            _sourceLanguageId = sourceLanguageId;
            _targetLanguageId = targetLanguageId;
            _targetFile = targetFile;
            foreach (KeyValuePair<string, string> translation in translations)
            {
                if (!_translations.ContainsKey(translation.Key))
                {
                    _translations[translation.Key] = new Queue<string>();
                }
                _translations[translation.Key].Enqueue(translation.Value);
            }
        }

        public object GetProperty(CustFileProperty property, PropSelectionType selection = PropSelectionType.IdentValue)
        {
            switch ((int)property)
            {
                case (int)CustFileProperty.SourceLanguageId:
                    return _sourceLanguageId;
                case (int)CustFileProperty.TargetLanguageId:
                    return _targetLanguageId;
                case SourceFileProperty:
                    return _sourceFile;
            }
            return null;
        }

        public CPAIResource HandleResource(string name, string type, int flags, int id)
        {
            if (!Resources.ContainsKey(name))
            {
                Resources[name] = new CPAIResource(this, name, type);
            }
            return Resources[name];
        }

        public void SuggestTargetPathRule(int index)
        {
            TargetPathRule = index;
        }

        public string GetTargetFile()
        {
            return _targetFile;
        }

        /// <summary>The next translation of a key, or null where none is left.</summary>
        internal string TakeTranslation(string key)
        {
            Queue<string> texts;
            return key != null && _translations.TryGetValue(key, out texts) && texts.Count > 0 ? texts.Dequeue() : null;
        }
    }

    public class CPAIResource
    {
        private readonly CPAICustomFile _file;
        private CPAIToken _currentToken;

        public readonly string Name;
        public readonly string Type;
        public readonly List<CPAIToken> Tokens = new List<CPAIToken>();
        public readonly Dictionary<enmResourceProperties, object> Properties = new Dictionary<enmResourceProperties, object>();

        internal CPAIResource(CPAICustomFile file, string name, string type)
        {
            _file = file;
            Name = name;
            Type = type;
        }

        /// <summary>Starts a new token, which HandleToken adds to the resource.</summary>
        public CPAIToken GetToken(int flags, bool create)
        {
            _currentToken = new CPAIToken();
            return _currentToken;
        }

        public void HandleToken()
        {
            _currentToken.Translation = _file.TakeTranslation(_currentToken.GetProperty(enmTokenProperties.Key, PropSelectionType.IdentValue) as string);
            Tokens.Add(_currentToken);
        }

        public void SetProperty(enmResourceProperties property, object value)
        {
            Properties[property] = value;
        }

        public CPAIStringList GetStringList()
        {
            return new CPAIStringList(_file);
        }
    }

    public class CPAIStringList
    {
        private readonly CPAICustomFile _file;

        internal CPAIStringList(CPAICustomFile file)
        {
            _file = file;
        }

        /// <summary>The file options are the custom file's own properties here.</summary>
        public CPAICustomFile GetFileOptions()
        {
            return _file;
        }
    }

    public class CPAIToken
    {
        private readonly Dictionary<enmTokenProperties, object> _properties = new Dictionary<enmTokenProperties, object>();
        private readonly Dictionary<string, object> _customProperties = new Dictionary<string, object>();

        internal string Translation;

        public IEnumerable<string> CustomPropertyNames
        {
            get { return _customProperties.Keys; }
        }

        public void SetProperty(enmTokenProperties property, object value)
        {
            _properties[property] = value;
        }

        public void SetProperty(string name, object value)
        {
            _customProperties[name] = value;
        }

        /// <summary>The final source text of a translated token is its translation.</summary>
        public object GetProperty(enmTokenProperties property, PropSelectionType selection)
        {
            if (property == enmTokenProperties.SourceText && selection == PropSelectionType.FinalValue && Translation != null)
            {
                return Translation;
            }
            object value;
            return _properties.TryGetValue(property, out value) ? value : null;
        }

        public object GetProperty(string name, PropSelectionType selection)
        {
            object value;
            return _customProperties.TryGetValue(name, out value) ? value : null;
        }
    }
}
