/*
 * Maps each page of the main window to the brush that marks it in the page menu. Related pages
 * share one fixed colour, and any page with no colour of its own gets the highlight colour of the
 * current colour layout.
 */
using System.Windows.Media;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Farbe einer Seite im Seitenmenü (gewählter Eintrag, Unterseiten). Jede Gruppe von Seiten
        /// hat ihre feste Farbe; Seiten ohne Gruppe haben die Markierungsfarbe des Farb-Layouts.
        /// </summary>
        public static Brush GetPageColor(mibelixPages page)
        {
            // Holds a colour string in "#AARRGGBB" form until the brush is built after the switch.
            string farbe;
            switch (page)
            {
                case mibelixPages.START:
                    farbe = "#FF4A90C8";
                    break;
                case mibelixPages.pgUmsaetze:
                case mibelixPages.pgUmsVorschau:
                case mibelixPages.pgUmsVorschau2:
                case mibelixPages.pgUmsBeleg:
                case mibelixPages.pgAuszuege:
                    farbe = "#FF5BA55B";
                    break;
                case mibelixPages.ZAHLUNG:
                case mibelixPages.pgUeberw:
                case mibelixPages.pgDauerAuft:
                case mibelixPages.pgPlanEingang:
                case mibelixPages.pgPlanAusgang:
                case mibelixPages.pgEmpfaenger:
                case mibelixPages.pgAlleFelder:
                    farbe = "#FFE08A2E";
                    break;
                case mibelixPages.AUFTRAG:
                case mibelixPages.pgAuftrage:
                case mibelixPages.pgMeineAuftr:
                case mibelixPages.pgBezahllauf:
                    farbe = "#FFD9643A";
                    break;
                case mibelixPages.pgAusw:
                case mibelixPages.pgAuswBalance:
                case mibelixPages.pgAuswGraph:
                    farbe = "#FF8E6BBF";
                    break;
                case mibelixPages.pgFinanzierung:
                case mibelixPages.pgFinSimulation:
                case mibelixPages.pgFinSimExpert:
                    farbe = "#FF3FA3A3";
                    break;
                // Only NICHTS, UNBEKANNT and values cast from numbers outside the enum end up
                // here. This path returns the layout's brush directly and skips the parsing below.
                default:
                    return Serializer.Colors.Farben.GetColor(SyleNoColors.eColors.Highlight);
            }
            // ConvertFromString returns an object, so it is cast to Color. Each call creates a new
            // brush.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(farbe));
        }
    }
}
