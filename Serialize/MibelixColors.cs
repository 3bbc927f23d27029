/*
 * Holds a colour layout for serialization as a list of type/value pairs. GetColorValue takes the
 * first entry with the requested type and a non-empty value; otherwise it returns a built-in
 * default for that type. GetColor turns that text into a new SolidColorBrush on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Ein Farb-Layout (*.ac9).
    /// </summary>
    public class MibelixColors
    {
        public SyleNoColors Farben = new SyleNoColors();
    }

    /// <summary>
    /// Die Farben eines Layouts; was das Layout nicht nennt, hat die Standardfarbe.
    /// </summary>
    public class SyleNoColors
    {
        public enum eColors
        {
            SYLENO_SCREEN,
            eDlg,
            MenuBackground,
            MenuText,
            Highlight,
            WindowTileBackground,
            WindowBackground
        }

        public List<SyleNoColor> Farbe = new List<SyleNoColor>();

        /// <summary>
        /// Der Farbwert als Text, z.B. "#FFDDE6F0".
        /// </summary>
        public string GetColorValue(eColors typ)
        {
            // With duplicate entries for one type, the first in the list wins.
            SyleNoColor f = Farbe.FirstOrDefault(c => c.Typ == typ);
            // An entry with an empty value counts as absent, so the default is used.
            if (f != null && !String.IsNullOrEmpty(f.Wert)) return f.Wert;
            switch (typ)
            {
                case eColors.MenuBackground: return "#FF2B5797";
                case eColors.MenuText: return "#FFFFFFFF";
                case eColors.Highlight: return "#FFCDE3F7";
                case eColors.WindowTileBackground: return "#FFF3F6FA";
                // SYLENO_SCREEN and eDlg share one default. WindowBackground has no case and gets
                // white from default.
                case eColors.SYLENO_SCREEN:
                case eColors.eDlg: return "#FFEEF2F7";
                default: return "#FFFFFFFF";
            }
        }

        public Brush GetColor(eColors typ)
        {
            // A stored value that is not valid colour text makes the conversion throw; no default
            // is substituted then.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(GetColorValue(typ)));
        }
    }

    public class SyleNoColor
    {
        public SyleNoColors.eColors Typ;
        public string Wert = "";
    }
}
