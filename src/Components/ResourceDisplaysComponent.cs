/*
 * Offers a single text display named Source that allows highlighting and screenshots, and backs it
 * with a TextDisplayInfo built for the resource.
 */
using System.Collections.Generic;
using Pass.AddIn.Core;
using Pass.AddIn.Framework;

namespace DnAndroidParser.Components
{
    public class ResourceDisplaysComponent : ResourceDisplays
    {
        #region [Methods]
        public override uint GetResourceDisplays(CPAIResource resource, ref List<CPAIResourceDisplay> displays)
        {
            CPAIResourceDisplay sourceDisplay = new CPAIResourceDisplay
                {
                    Name = "Source",
                    Ident = "Source",
                    ID = 1,
                    Type = ResourceDisplayType.Text,
                    Flags = ResourceDisplayFlags.CanHighlight | ResourceDisplayFlags.CanSaveShot
                };

            displays.Add(sourceDisplay);

            return 0;
        }

        public override IPAINetStandardResourceInfo GetStandardResourceInfo(CPAIResource resource, int displayId)
        {
            // displayId is not checked, so every request gets a text info for the same resource.
            return new TextDisplayInfo(resource, ((Pass.AddIn.Framework.AddInComponent)AddInInstance).PAIAddIn);
        }
        #endregion
    }
}
