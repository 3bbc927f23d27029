using System.Linq;
using System.Xml.Linq;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Helfer der Leser für XML-Rechnungen.
    /// </summary>
    public static class clsGlobal
    {
        /// <summary>
        /// Der Text des Kindelements mit dem Namen (ohne Namensraum), "" wenn es fehlt.
        /// </summary>
        public static string GetInnerText(XElement xN, string sName)
        {
            return GetInnerText(xN, new string[] { sName });
        }

        /// <summary>
        /// Folgt dem Pfad von Kindelement zu Kindelement (je das erste mit dem Namen) und gibt den
        /// Text des letzten zurück, "" wenn eines fehlt.
        /// </summary>
        public static string GetInnerText(XElement xN, string[] sPfad)
        {
            XElement x = xN;
            foreach (string sName in sPfad)
            {
                x = x.Elements().FirstOrDefault(e => e.Name.LocalName == sName);
                if (x == null) return "";
            }
            return x.Value;
        }
    }
}
