/*
 * Plain data holder for one filter rule as edited by MibelixRegelEdit. cbo holds the selected
 * condition index and RegelKurz a short code for the rule.
 */
namespace Mibelix.Syleno.Controls
{
    public class MibelixRegel
    {
        public int Modus { get; set; }
        public string Text { get; set; }
        public string Bedingung { get; set; }
        public int cbo { get; set; }
        public bool IsZusatz { get; set; }
        public string Zusatz { get; set; }
        public bool Checked { get; set; }
        public int LfdNr { get; set; }
        public string RegelKurz { get; set; }


        /// <summary>
        /// Strings start empty, never null.
        /// </summary>
        public MibelixRegel()
        {
            Text = "";
            Bedingung = "";
            Zusatz = "";
            RegelKurz = "";
        }
    }
}
