namespace DnAndroidParser
{
    internal class HighlightInfo
    {
        /// <summary>
        /// The token position property names, hidden in CustomPropertiesComponent and read
        /// in TextDisplayInfo.
        /// </summary>
        internal const string Line = "Line";
        internal const string Column = "Column";
        internal const string Length = "Length";
    }
}
