namespace DnAndroidParser
{
    internal class HighlightInfo
    {
        /// <summary>
        /// The property names must equal the strings hidden in CustomPropertiesComponent and read
        /// in TextDisplayInfo.
        /// </summary>
        internal const string Line = "Line";
        internal const string Column = "Column";
        internal const string Length = "Length";
    }
}
