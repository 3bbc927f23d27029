using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Misc
{
    /// <summary>Umrechnungen zum Sicherheitsmedium.</summary>
    public static class MibelixMisc
    {
        /// <summary>Das Format der Schlüsseldatei zum Sicherheitsverfahren: RAH-11 V13, RAH-12 und höher V32, sonst V6.</summary>
        public static eVersion SecModus2EVersion(HbSecModus modus)
        {
            if (modus == HbSecModus.RAH_11) return eVersion.RandSec_V13;
            if (modus == HbSecModus.RAH_12_PLUS) return eVersion.RandSec_V32;
            return eVersion.RandSec_V6;
        }
    }
}
