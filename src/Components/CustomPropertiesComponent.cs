/*
 * Defines how the host shows this parser's custom token properties: the Line, Column and Length
 * position properties are hidden, and every other named property is shown as a read-only string.
 */
using System;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;

namespace DnAndroidParser.Components
{
    public class CustomPropertiesComponent : CustomProperties
    {
        #region [Methods]
        public override int GetPropertyDefinitions(object[] names, CPAIPropertyDefinitions propdefs)
        {
            // Each definition is written at the same index as its name in names. An empty name is
            // skipped, so nothing is defined at that index.
            for (int inx = 0; inx < names.Length; inx++)
            {
                // highlight properties are hidden, all others are shown read-only
                string propertyName = names[inx].ToString();
                if (string.IsNullOrEmpty(propertyName))
                {
                    continue;
                }

                switch (propertyName)
                {
                    case HighlightInfo.Line:
                    case HighlightInfo.Column:
                    case HighlightInfo.Length:
                        HideCustomProperty(propdefs, inx, propertyName);
                        break;
                    default:
                        ReadOnlyCustomProperty(propdefs, inx, propertyName);
                        break;
                }
            }

            return 0;
        }

        private static void HideCustomProperty(CPAIPropertyDefinitions propdefs, int inx, string propertyName)
        {
            propdefs.SetPrompt(inx, propertyName);
            propdefs.SetType(inx, PropertyTypeDefinitions.String);
            // Flags 2 here and 1 in ReadOnlyCustomProperty are the only difference between the two
            // helpers.
            propdefs.SetFlags(inx, 2); // hidden
        }

        private static void ReadOnlyCustomProperty(CPAIPropertyDefinitions propdefs, int inx, string propertyName)
        {
            propdefs.SetPrompt(inx, propertyName);
            propdefs.SetType(inx, PropertyTypeDefinitions.String);
            propdefs.SetFlags(inx, 1); // read-only
        }
        #endregion
    }
}
