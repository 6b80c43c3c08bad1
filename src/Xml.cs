/*
 * Loads an XML file that may be strict UTF-8 or, failing that, code page 1250 text, dropping any
 * BOM and a leading XML declaration before parsing the already decoded string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace DalviZo
{
    internal static class Xml
    {
        public static XDocument LoadTolerant(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            string s;
            try { s = new UTF8Encoding(false, true).GetString(bytes); }    // strogi UTF-8, inače je to 1250
            catch (DecoderFallbackException) { s = Encoding.GetEncoding(1250).GetString(bytes); }
            s = s.TrimStart('\uFEFF');
            // A declaration is removed only when it stands at the very start.
            if (s.StartsWith("<?xml"))                                      // deklaracija se odbacuje
            {
                int i = s.IndexOf("?>", StringComparison.Ordinal);
                if (i > 0) s = s.Substring(i + 2);
            }
            return XDocument.Parse(s);
        }
    }
}
