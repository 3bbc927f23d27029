using System;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Print
{
    /// <summary>
    /// Die Ausrichtung, mit der ein Druck vorgeschlagen wird.
    /// </summary>
    public enum DruckModus
    {
        HOCHFORMAT,
        QUERFORMAT
    }

    /// <summary>
    /// Fragt vor dem Drucken einer Tabelle, was (alle oder die markierten Zeilen) und wie
    /// (Hoch- oder Querformat) gedruckt wird, und gibt die Fußzeilen der Drucke.
    /// </summary>
    public static class clsDruck
    {
        /// <summary>
        /// Die Wahl des Benutzers; Result ist falsch, wenn er abbricht. Die markierten Zeilen
        /// stehen zur Wahl, wenn in grd mehrere markiert sind.
        /// </summary>
        public static DruckOptionen WähleDruckBereich(DruckModus modus, MibelixDataGrid grd = null)
        {
            frmDruckBereich frm = new frmDruckBereich(modus == DruckModus.QUERFORMAT, grd != null && grd.SelectedRows.Count > 1);
            DruckOptionen opt = new DruckOptionen();
            opt.Result = frm.ShowDialog() == true;
            opt.Hochformat = frm.Hochformat;
            opt.Bereich = frm.Markierung ? DruckBereich.Markierung : DruckBereich.Alle;
            return opt;
        }

        /// <summary>
        /// Die Fußzeile: Programm, Tag und Uhrzeit des Drucks.
        /// </summary>
        public static string[] GetFooter()
        {
            return new[] { MibelixOption.PROGRAMMNAME + ", gedruckt am " + DateTime.Now.ToString("dd.MM.yyyy") + " um " + DateTime.Now.ToString("HH:mm") + " Uhr" };
        }
    }
}
