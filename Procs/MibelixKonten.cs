using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Die Konten der Benutzerdatenbank (Tabelle Konten, dazu BankDaten des Zugangs), in der
    /// Reihenfolge von Konten.Nr.
    /// </summary>
    public class MibelixKonten
    {
        private const string SQL_KONTEN = "SELECT Konten.*, BankDaten.BankName AS BankName, BankDaten.Bankleitzahl AS BLZ_Bank, "
            + "BankDaten.Benutzerkennung AS Benutzer, BankDaten.HBCIVersion AS HBCIVersion, BankDaten.Flags AS BankFlags "
            + "FROM Konten LEFT JOIN BankDaten ON BankDaten.ID = Konten.BankID ORDER BY Konten.Nr, Konten.ID";

        private List<KontoDaten> mItems = new List<KontoDaten>();

        public MibelixKonten()
        {
        }

        /// <summary>
        /// Liest alle Konten aus db.
        /// </summary>
        public MibelixKonten(Connection db)
        {
            Fill(db);
        }

        public List<KontoDaten> Items
        {
            get { return mItems; }
        }

        public int Count
        {
            get { return mItems.Count; }
        }

        /// <summary>
        /// Das Konto, das der Benutzer zuletzt gewählt hat.
        /// </summary>
        public int AktivKontoID { get; set; }

        public void Fill(Connection db)
        {
            Fill(db, mibelixKontoTyp.ktAlle, "");
        }

        /// <summary>
        /// Liest die Konten neu: nur die Kontoarten aus ktTyp und, wenn sUserName nicht leer
        /// ist, nur Konten, in deren Inhaber der Name vorkommt.
        /// </summary>
        public void Fill(Connection db, mibelixKontoTyp ktTyp, string sUserName)
        {
            mItems = new List<KontoDaten>();
            using (RecordSet rs = new RecordSet(SQL_KONTEN, db))
            {
                while (!rs.EOF)
                {
                    KontoDaten k = LeseKonto(rs);
                    bool bTyp = ktTyp == mibelixKontoTyp.ktAlle || (k.KontoTyp & ktTyp) != 0;
                    bool bName = string.IsNullOrEmpty(sUserName) || k.Inhaber.IndexOf(sUserName, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (bTyp && bName) mItems.Add(k);
                    rs.MoveNext();
                }
            }
        }

        private static KontoDaten LeseKonto(RecordSet rs)
        {
            KontoDaten k = new KontoDaten();
            k.KontoID = rs.GetLong("ID");
            k.BankID = rs.GetLong("BankID");
            k.Gruppe = rs.GetLong("Gruppe");
            k.KontoFlags = rs.GetLong("Flags");
            k.KontoTyp = (mibelixKontoTyp)rs.GetLong("KontoTyp");
            k.IsOnlineKonto = rs.GetBool("OnlineKonto");
            k.KontoName = rs.GetValue("KontoName");
            k.KontoNummer = rs.GetValue("KontoNummer");
            k.UnterKonto = rs.GetValue("UnterKonto");
            k.BLZ_Konto = rs.GetValue("BLZ_Konto");
            k.IBAN = rs.GetValue("IBAN");
            k.BIC = rs.GetValue("BIC");
            k.KontoWährung = rs.GetValue("KontoWährung");
            k.Inhaber = rs.GetValue("Name");
            k.Saldo = rs.GetValue("Saldo");
            k.SaldoStand = rs.GetValue("SaldoStand");
            k.SaldoZeit = rs.GetValue("SaldoZeit");
            k.SaldoAbruf = rs.GetValue("SaldoAbruf");
            k.SaldoAbrufZeit = rs.GetValue("SaldoAbrufZeit");
            k.Icon = rs.GetValue("Icon");
            k.Medien = rs.GetValue("Medien");
            k.EbicsOrders = rs.GetValue("EbicsOrders");
            k.GVs = rs.GetValue("GVs");
            k.BankName = rs.GetValue("BankName");
            k.BLZ_Bank = rs.GetValue("BLZ_Bank");
            k.Benutzer = rs.GetValue("Benutzer");
            k.HBCIVersion = rs.GetLong("HBCIVersion");
            k.BankFlags = rs.GetLong("BankFlags");
            return k;
        }

        /// <summary>
        /// Das Konto mit der ID, sonst null.
        /// </summary>
        public KontoDaten ItemByID(int KontoID)
        {
            return mItems.Find(k => k.KontoID == KontoID);
        }

        public bool Exists(int KontoID)
        {
            return ItemByID(KontoID) != null;
        }

        /// <summary>
        /// Füllt die Auswahl mit den Konten, von denen per IBAN überwiesen werden kann; falsch,
        /// wenn es keines gibt.
        /// </summary>
        public bool AnzeigeFreischaltung(ItemsControl cbo)
        {
            cbo.Items.Clear();
            foreach (KontoDaten k in mItems)
            {
                if (k.IsZahlKonto && !string.IsNullOrEmpty(k.IBAN)) cbo.Items.Add(k);
            }
            return cbo.Items.Count > 0;
        }
    }
}
