namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Umsätze im Hauptprogramm; UmbBelegRootLesen steht in Sitzung/clsUms.Sitzung.cs.
    /// </summary>
    public static partial class clsUms
    {
        /// <summary>
        /// Umsätze.LeseStatus wie Grids.LeseStatus: 0 gelesen, 1 neu, 2 verändert.
        /// </summary>
        public enum mibelixUmsLeseStatus
        {
            ulsKeine = 0
        }

        /// <summary>
        /// Der Stammordner der Belege zu den Umsätzen der geöffneten Datenbank (endet mit dem
        /// Trennzeichen); UmsBelegRootLesen setzt ihn.
        /// </summary>
        public static string UmsBelegRootPath = "";
    }
}
