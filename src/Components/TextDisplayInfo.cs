using System;
using System.IO;
using System.Xml.Linq;
using Pass.AddIn.Core;

namespace DnAndroidParser.Components
{
    /// <summary>
    /// Supplies the host with a temporary copy of the source file and token positions for
    /// highlighting.
    /// </summary>
    public class TextDisplayInfo : IPAINetStandardResourceInfo
    {
        #region [Fields]
        private CPAIAddIn _addin;
        private readonly CPAIResource _resource;
        #endregion

        #region [Methods]
        public TextDisplayInfo(CPAIResource resource, CPAIAddIn paiAddIn)
        {
            _addin = paiAddIn;
            _resource = resource;
        }

        public int Destroy()
        {
            return 0;
        }

        public int GetData(ref string filepath, ref bool bTemporary)
        {
            // copy the source file of the string list to a temporary file
            string contextSourceFilePath = _resource.GetStringList().GetFileOptions().GetProperty((CustFileProperty)(-2)) as string;
            if (contextSourceFilePath != null)
            {
                string tempFile = null;
                try
                {
                    tempFile = Path.GetTempFileName();

                    // try to make the xml formatted and do not throw an exception if it cannot be done the process can go on 
                    try
                    {
                        XDocument xDocument = XDocument.Load(contextSourceFilePath);
                        xDocument.Save(tempFile);
                    }
                    catch (Exception ex)
                    {
                        Tools.WriteWarningLog(ex.Message);
                        // A raw copy is the fallback when the file is not valid XML.
                        File.Copy(contextSourceFilePath, tempFile, true);
                    }

                    filepath = tempFile;
                    // bTemporary tells the host it owns the temp file.
                    bTemporary = true;
                    return 0;
                }
                catch (Exception)
                {
                    // something bad has happened.. eg. source file path was modified after the token was read
                    if (tempFile != null) File.Delete(tempFile);
                }
            }
            
            // no context data is present or no valid xml file can be retrieved, 
            // so return no file data
            filepath = null;
            bTemporary = false;
            return -1;
        }

        public int GetTokenTextPosition(CPAIToken token, ref int line, ref int col, ref int len)
        {
            line = GetTextPosition(token, HighlightInfo.Line);
            col = GetTextPosition(token, HighlightInfo.Column);
            len = GetTextPosition(token, HighlightInfo.Length);

            return 0;
        }

        /// <summary>
        /// Returns -1 for a missing property; a stored non-int value would make the cast throw.
        /// </summary>
        private int GetTextPosition(CPAIToken token, string property)
        {
            object propertyValue = token.GetProperty(property, PropSelectionType.IdentValue);
            if (propertyValue != null)
            {
                return (int)propertyValue;
            }

            return -1;
        }

        public int GetType()
        {
            return 0;
        }

        int IPAINetStandardResourceInfo.GetData(ref string s, ref bool t)
        {
            return GetData(ref s, ref t);
        }

        int IPAINetStandardResourceInfo.GetTokenTextPosition(CPAIToken s, ref int t, ref int u, ref int v)
        {
            return GetTokenTextPosition(s, ref t, ref u, ref v);
        }

        int IPAINetStandardResourceInfo.Destroy()
        {
            return Destroy();
        }
        #endregion
    }
}
