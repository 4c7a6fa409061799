using System;

namespace DnAndroidParser
{
    /// <summary>
    /// Thrown by AndroidParser.ParseFile when the source file fails its check; the reason is
    /// already in the host's log.
    /// </summary>
    internal class FileCheckFailedException : Exception
    {
    }
}
