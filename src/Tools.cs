using DnAndroidParser.Components;
using Pass.AddIn.Core;

namespace DnAndroidParser
{
    /// <summary>
    /// Writes to the host's log through the application tools kept by AddInComponent.Initialize.
    /// </summary>
    internal class Tools
    {
        internal static void WriteErrorLog(string message)
        {
            AddInComponent.StaticApplicationTools.WriteLog(message, ATLogType.AT_LOG_ERROR);
        }

        internal static void WriteWarningLog(string message)
        {
            AddInComponent.StaticApplicationTools.WriteLog(message, ATLogType.AT_LOG_WARNING);
        }
    }
}
