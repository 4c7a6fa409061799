using System.Drawing;
using System.IO;

namespace DnAndroidParser
{
    /// <summary>
    /// The icons embedded in the assembly (Resources\*.ico), each with a 16x16 and a 32x32 image.
    /// </summary>
    internal class Icons
    {
        internal static readonly Icon android = Load("android");
        internal static readonly Icon oldJava = Load("oldJava");
        internal static readonly Icon newJava = Load("newJava");

        private static Icon Load(string name)
        {
            using (Stream stream = typeof(Icons).Assembly.GetManifestResourceStream("DnAndroidParser.Resources." + name + ".ico"))
            {
                return new Icon(stream);
            }
        }
    }
}
