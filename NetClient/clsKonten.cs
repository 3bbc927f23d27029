using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Die Konten der Datenbank (MibelixKonten), für einen Sendelauf nur die, deren Aufträge
    /// MibelixNet sendet.
    /// </summary>
    public class clsKonten : List<KontoDaten>
    {
        /// <summary>Alle Konten.</summary>
        public clsKonten(Connection db) : this(db, true, false)
        {
        }

        /// <summary>
        /// bAlle: alle Konten; sonst die Konten der EBICS-Zugänge und die PayPal-Konten, mit
        /// bSendHbci auch die der übrigen (FinTS-)Zugänge.
        /// </summary>
        public clsKonten(Connection db, bool bAlle, bool bSendHbci)
        {
            HashSet<int> ebics = new HashSet<int>();
            using (RecordSet rs = new RecordSet("SELECT ID FROM BankDaten WHERE Sicherheitsmodus = @p0", db, (int)HbSecModus.EBICS))
            {
                while (!rs.EOF)
                {
                    ebics.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            foreach (KontoDaten k in new MibelixKonten(db).Items)
            {
                bool bPayPal = k.KontoTyp == mibelixKontoTyp.PayPal;
                if (bAlle || bPayPal || ebics.Contains(k.BankID) || (bSendHbci && k.BankID != 0))
                {
                    Add(k);
                }
            }
        }
    }
}
