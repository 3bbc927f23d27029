using System.Collections.Generic;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Eine Kostenstelle (Tabelle Kostenstellen).
    /// </summary>
    public class MibelixKostenstelle
    {
        public int ID { get; set; }
        public int Nr { get; set; }
        public int Parent { get; set; }
        public int Flag { get; set; }
        public bool Einnahmen { get; set; }
        public string Name { get; set; } = "";

        /// <summary>
        /// Der Name, wie ihn eine Auswahlliste zeigt.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Die Kostenstellen des Benutzers.
    /// </summary>
    public class MibelixKostenstellen : List<MibelixKostenstelle>
    {
    }
}
