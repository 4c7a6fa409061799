/*
 * Target path rule indexes; AndroidStrings is the only rule.
 */
namespace DnAndroidParser
{
    internal class TargetFilePath
    {
        internal const int AndroidStrings = 0;
    }
}
