using System.Collections.Generic;
using System.Linq;

using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Ein Konto der UPD (HIUPD): Kontoverbindung, IBAN/BIC, Kunden-ID, Währung, Inhaber,
    /// Produkt und die erlaubten Geschäftsvorfälle. KontoID ist die ID in Konten, sobald das
    /// Konto dort angelegt ist.
    /// </summary>
    public class MibelixUPDKonto
    {
        public string Nummer { get; set; } = "";
        public string Unterkonto { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string KundenID { get; set; } = "";
        public string Waehrung { get; set; } = "";
        public string Produktbezeichnung { get; set; } = "";
        public MibelixTextListe Kontoinhaber { get; } = new MibelixTextListe();
        public MibelixGVs GVs { get; } = new MibelixGVs();
        public int KontoID { get; set; }
    }

    /// <summary>
    /// Die Userparameterdaten: Version und Verwendung aus HIUPA, die Konten aus HIUPD.
    /// </summary>
    public class MibelixUPD
    {
        public int UPDVersion { get; private set; }

        /// <summary>HIUPA "UPD-Verwendung" 0: nur die genannten Geschäftsvorfälle sind erlaubt.</summary>
        public bool NurErlaubteGVs { get; private set; }

        public bool Changed { get; set; }

        public List<MibelixUPDKonto> Konten { get; } = new List<MibelixUPDKonto>();

        public void Clear()
        {
            Konten.Clear();
            UPDVersion = 0;
            NurErlaubteGVs = false;
        }

        public void AddUPA(MibelixSegment seg)
        {
            UPDVersion = Procs.MibelixProcs.StringToInt(seg.Teil(3, 0));
            NurErlaubteGVs = seg.Teil(4, 0) == "0";
        }

        /// <summary>
        /// HIUPD ab Version 6: Kontoverbindung (Nummer, Unterkonto, Land, BLZ), IBAN, Kunden-ID,
        /// Kontoart, Währung, zwei Inhaber, Produkt, Limit, dann die erlaubten Geschäftsvorfälle;
        /// vor Version 6 fehlt die IBAN.
        /// </summary>
        public void AddUPD(MibelixSegment seg)
        {
            int v = seg.Version >= 6 ? 1 : 0;
            MibelixUPDKonto k = new MibelixUPDKonto
            {
                Nummer = seg.Teil(2, 0),
                Unterkonto = seg.Teil(2, 1),
                BLZ = seg.Teil(2, 3),
                IBAN = v == 1 ? seg.Teil(3, 0) : "",
                KundenID = seg.Teil(3 + v, 0),
                Waehrung = seg.Teil(5 + v, 0),
                Produktbezeichnung = seg.Teil(8 + v, 0),
            };
            foreach (int p in new[] { 6 + v, 7 + v })
            {
                if (seg.Teil(p, 0) != "") k.Kontoinhaber.Add(seg.Teil(p, 0));
            }
            foreach (MibelixElement e in seg.Elemente.Skip(9 + v))
            {
                string gv = e.SubElemente.Count > 0 ? e.SubElemente[0] : "";
                if (gv.Length == 5 && !k.GVs.Contains(gv)) k.GVs.Add(gv);
            }
            Konten.Add(k);
        }
    }
}
