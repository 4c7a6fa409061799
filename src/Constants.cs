/*
 * Shared constants: the error code returned when a file check fails, resource names, and the six
 * plural forms that HandlePluralsTag walks in order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DnAndroidParser
{
    internal class Constants
    {
        internal const uint FileCheckFailed = 0x80040136;

        internal const string TextValueNotAssigned = "";

        internal const string AndroidStrings = "Android Strings";

        internal static readonly ReadOnlyCollection<string> AllPluralForms = new List<string>
        {
            "zero", "one", "two", "few", "many", "other"
        }.AsReadOnly();

        internal static string Strings = "Strings";
    }
}
