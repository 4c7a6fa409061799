using System;
using System.Collections.Generic;
using System.Drawing;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;

namespace DnAndroidParser.Components
{
    /// <summary>
    /// Entry point registered with the host; Initialize must run before any parsing because
    /// QueryTargetPath reads StaticApplicationTools.
    /// </summary>
    public class AddInComponent : AddIn
    {
        /// <summary>
        /// Set once in Initialize and read statically by ParserComponent.QueryTargetPath; null
        /// until then.
        /// </summary>
        public static CPAIApplicationTools StaticApplicationTools { get; private set; }

        // The sized icons, keyed by id and size, are kept so that the handles given to the host stay valid.
        private readonly Dictionary<string, Icon> _sizedIcons = new Dictionary<string, Icon>();

        // Initialize PI
        public override int Initialize(CPAIInit init, CPAIApplicationTools apptools, CPAIAddIn addin)
        {
            // The ident prefix must match the resource icon string set in AndroidParser.ParseFile
            // ("Android Resource File Parser:Android").
            init.Ident = "Android Resource File Parser";
            init.Name = Strings.strAddInName;
            init.Type = AddinType.CustomParser;
            init.ReferFile = "DnAndroidParser.dll";
            init.InfoText = Strings.strAddInInfo;

            StaticApplicationTools = apptools;

            return 0;
        }

        public override int GetErrorText(long err, ref string text)
        {
            // The host passes a long; only the low 32 bits are compared with the uint error code
            // returned by ParserComponent.ParseFile.
            if ((uint) err == Constants.FileCheckFailed)
            {
                text = Strings.errFileCheckFailed;
                return 0;
            }
            return base.GetErrorText(err, ref text);
        }

        /// <summary>
        /// Returns IntPtr.Zero for unknown ids so the host falls back to no icon.
        /// </summary>
        public override IntPtr GetIconHandle(string id, bool bLarge)
        {
            Icon icon = null;
            switch (id)
            {
                case "Android":
                    icon = Icons.android;
                    break;
                case "OldJava":
                    icon = Icons.oldJava;
                    break;
                case "NewJava":
                    icon = Icons.newJava;
                    break;
            }

            if (icon == null) return IntPtr.Zero;

            Size iconSize = bLarge ? new Size(32, 32) : new Size(16, 16);
            // Re-creating the icon picks the 32x32 or 16x16 image from the embedded resource; the
            // handle stays valid only while this Icon object is alive, so it is kept.
            string key = id + iconSize.Width;
            if (!_sizedIcons.ContainsKey(key)) _sizedIcons[key] = new Icon(icon, iconSize);

            return _sizedIcons[key].Handle;
        }
    }
}
