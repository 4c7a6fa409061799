// Stand-in for the host program's add-in API (Pass.AddIn.Framework): the host is not rebuilt here.
// Written from the add-in's calls alone, with only the members it calls; see README.md.
using System;
using System.Collections.Generic;
using System.Reflection;
using Pass.AddIn.Core;

namespace Pass.AddIn.Framework
{
    /// <summary>What the host hands every component of an add-in.</summary>
    public abstract class Component
    {
        public object AddInInstance { get; internal set; }
        public CPAIApplicationTools ApplicationTools { get; internal set; }
    }

    public abstract class AddIn : Component
    {
        public virtual int Initialize(CPAIInit init, CPAIApplicationTools apptools, CPAIAddIn addin)
        {
            return 0;
        }

        /// <summary>Non-zero: the code is not known.</summary>
        public virtual int GetErrorText(long err, ref string text)
        {
            return -1;
        }

        public virtual IntPtr GetIconHandle(string id, bool bLarge)
        {
            return IntPtr.Zero;
        }
    }

    public abstract class Parser : Component
    {
        public abstract int GetCustomParserData(ref CPAICustomParserData parserData);
        public abstract long ParseFile(string filename, enmParsingTypes action, CPAICustomFile customFile);
        public abstract int GetTargetPathRule(int index, ref string name, ref string desc, ref string path);
        public abstract int QueryTargetPath(string par, string projectpath, string srcpath, int langid, ref string result);
    }

    public abstract class CustomProperties : Component
    {
        public abstract int GetPropertyDefinitions(object[] names, CPAIPropertyDefinitions propdefs);
    }

    public abstract class ResourceDisplays : Component
    {
        public abstract uint GetResourceDisplays(CPAIResource resource, ref List<CPAIResourceDisplay> displays);
        public abstract IPAINetStandardResourceInfo GetStandardResourceInfo(CPAIResource resource, int displayId);
    }

    /// <summary>
    /// What the host makes for an add-in assembly: one instance of each of its public component
    /// classes, each handed this instance and the host's application tools.
    /// </summary>
    public class AddInComponent
    {
        public CPAIAddIn PAIAddIn { get; private set; }
        public AddIn AddIn { get; private set; }
        public Parser Parser { get; private set; }
        public CustomProperties CustomProperties { get; private set; }
        public ResourceDisplays ResourceDisplays { get; private set; }

        public AddInComponent(Assembly assembly, CPAIApplicationTools applicationTools, CPAIAddIn paiAddIn)
        {
            PAIAddIn = paiAddIn;
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) continue;

                Component component = (Component)Activator.CreateInstance(type);
                component.AddInInstance = this;
                component.ApplicationTools = applicationTools;
                AddIn = component as AddIn ?? AddIn;
                Parser = component as Parser ?? Parser;
                CustomProperties = component as CustomProperties ?? CustomProperties;
                ResourceDisplays = component as ResourceDisplays ?? ResourceDisplays;
            }
        }
    }
}
