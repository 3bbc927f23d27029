using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Schreibt Umsätze in die Tabelle Umsätze eines Kontos und setzt seinen Saldo: die Antworten
    /// der Bank (MT940, CAMT, Screen-Scraping) und die Umsätze eines Imports. Ein Umsatz, der im
    /// Konto schon steht (gleiches Buchungsdatum, Betrag, Name und Verwendungszweck), wird nicht
    /// noch einmal geschrieben: Abrufe und Dateien überschneiden sich.
    /// </summary>
    public static class MibelixWriteToDB
    {
        /// <summary>
        /// Fortschritt beim Schreiben: Status 0, Anteil in Prozent, Text.
        /// </summary>
        public delegate void CallbackDelegate(int Status, double percent, string text);

        /// <summary>
        /// Liest sDaten (MT940 oder mit bCamt CAMT) und schreibt die Umsätze ins Konto; der
        /// Umsatzstand des Kontos wird heute. sDatei kommt in die Spalte Datei. Gibt die Zahl der
        /// neuen Umsätze zurück.
        /// </summary>
        public static int WriteToDatabase(int KontoID, string sDaten, bool bCamt, Connection db, CallbackDelegate callback, string sDatei)
        {
            List<MibelixUmsatz> lUms = bCamt ? new MibelixCAMT(sDaten).Umsaetze : new MibelixMT940(sDaten).Umsaetze;
            int n = WriteUmsaetze(KontoID, lUms, db, callback, sDatei);
            db.Execute("UPDATE Konten SET UmsStand = @p0 WHERE ID = @p1", MibelixProcs.TodayHbci(), KontoID);
            return n;
        }

        /// <summary>
        /// Umsätze vom Screen-Scraping: ohne Salden der Bank; mit sSaldo (aktueller Saldo) wird der
        /// Saldo nach jedem Umsatz rückwärts vom jüngsten aus gerechnet.
        /// </summary>
        public static int WriteSSCToDatabase(int KontoID, List<MibelixUmsatz> Umsaetze, Connection db, CallbackDelegate callback, string sSaldo)
        {
            if (!string.IsNullOrEmpty(sSaldo))
            {
                List<MibelixUmsatz> lSort = new List<MibelixUmsatz>(Umsaetze);
                lSort.Sort((a, b) => string.CompareOrdinal(b.Buchungsdatum, a.Buchungsdatum));
                double dSaldo = MibelixProcs.BetragWert(sSaldo);
                foreach (MibelixUmsatz u in lSort)
                {
                    u.SchlussSaldo.Wert = MibelixProcs.Betrag2String(dSaldo);
                    dSaldo -= MibelixProcs.BetragWert(u.Betrag.Wert);
                }
            }
            return WriteUmsaetze(KontoID, Umsaetze, db, callback, "");
        }

        /// <summary>
        /// Schreibt die Umsätze, die im Konto noch fehlen (neu, ungelesen), und übernimmt den
        /// Schlusssaldo des letzten, wenn er jünger ist als der gespeicherte.
        /// </summary>
        public static int WriteUmsaetze(int KontoID, List<MibelixUmsatz> Umsaetze, Connection db, CallbackDelegate callback, string sDatei)
        {
            if (Umsaetze.Count == 0) return 0;
            string sVon = null;
            foreach (MibelixUmsatz u in Umsaetze)
            {
                if (sVon == null || string.CompareOrdinal(u.Buchungsdatum, sVon) < 0) sVon = u.Buchungsdatum;
            }
            // Die Umsätze des Kontos ab dem ältesten Buchungsdatum, gezählt je Schlüssel.
            Dictionary<string, int> dVorhanden = new Dictionary<string, int>();
            using (RecordSet rs = new RecordSet("SELECT Buchungsdatum, Betrag, Name_Original, Vwz_Original FROM Umsätze WHERE KontoID = @p0 AND Buchungsdatum >= @p1", db, KontoID, sVon))
            {
                while (!rs.EOF)
                {
                    string sKey = Schluessel(rs.GetValue("Buchungsdatum"), rs.GetValue("Betrag"), rs.GetValue("Name_Original"), rs.GetValue("Vwz_Original"));
                    dVorhanden[sKey] = dVorhanden.ContainsKey(sKey) ? dVorhanden[sKey] + 1 : 1;
                    rs.MoveNext();
                }
            }

            int id = db.GetMax("ID", "Umsätze");
            int iNeu = 0;
            int i = 0;
            bool bTrans = db.BeginTrans();
            try
            {
                foreach (MibelixUmsatz u in Umsaetze)
                {
                    i++;
                    string sBetrag = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(u.Betrag.Wert));
                    string sName = u.Name.GetAll('\t');
                    string sVwz = u.VWZ.GetAll('\t');
                    string sKey = Schluessel(u.Buchungsdatum, sBetrag, sName, sVwz);
                    if (dVorhanden.ContainsKey(sKey) && dVorhanden[sKey] > 0)
                    {
                        dVorhanden[sKey]--;
                        continue;
                    }
                    id++;
                    iNeu++;
                    bool bSepa = u.GegenKonto.IBAN != "";
                    db.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, LeseStatus, Einnahme, KontoNummer, BLZ_Konto, KontoWährung, Name, Währung, Betrag, " +
                        "SaldoNach, Vwz, Buchungsdatum, Wertstellungsdatum, AuswDatum, Buchungstext, GVCode, Primanota, Referenz, Bankreferenz, " +
                        "EndToEndId, MandatsRef, GläubigerID, Datei, Name_Original, Vwz_Original) VALUES (@p0, @p1, @p2, 1, @p3, @p4, @p5, @p6, @p7, @p8, @p9, " +
                        "@p10, @p11, @p12, @p13, @p12, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p7, @p11)",
                        id, KontoID, u.Buchungsdatum + id.ToString("D8"), MibelixProcs.BetragWert(sBetrag) > 0 ? 1 : 0,
                        bSepa ? u.GegenKonto.IBAN : u.GegenKonto.Nummer, bSepa ? u.GegenKonto.BIC : u.GegenKonto.BLZ,
                        u.Konto.Waehrung, sName, u.Betrag.Waehrung, sBetrag, u.SchlussSaldo.Wert, sVwz, u.Buchungsdatum, u.Wertstellungsdatum,
                        u.Buchungstext, u.GVCode, u.Primanota, u.Referenz, u.Bankreferenz, u.EndToEndId, u.MandatsRef, u.GläubigerID, sDatei ?? "");
                    if (callback != null && i % 50 == 0) callback(0, 100.0 * i / Umsaetze.Count, "Umsatz " + i.ToString() + " von " + Umsaetze.Count.ToString());
                }
                if (bTrans) db.CommitTrans();
            }
            catch
            {
                if (bTrans) db.RollbackTrans();
                throw;
            }
            SetzeSaldo(KontoID, Umsaetze[Umsaetze.Count - 1], db);
            Logger.WriteLog("Konto " + KontoID.ToString() + ": " + iNeu.ToString() + " von " + Umsaetze.Count.ToString() + " Umsätzen neu", false);
            return iNeu;
        }

        /// <summary>
        /// Wie CheckUmsSaldo der Bankantworten: ein gespeicherter Saldo weicht nur einem mit
        /// späterem Datum.
        /// </summary>
        private static void SetzeSaldo(int KontoID, MibelixUmsatz u, Connection db)
        {
            if (u.SchlussSaldo.Wert == "") return;
            string sDatum = u.SaldoDatum != "" ? u.SaldoDatum : u.Buchungsdatum;
            db.Execute("UPDATE Konten SET Saldo = @p0, SaldoDatum = @p1 WHERE ID = @p2 AND (Saldo = '' OR SaldoDatum < @p1)",
                MibelixProcs.Betrag2String(MibelixProcs.BetragWert(u.SchlussSaldo.Wert)), sDatum, KontoID);
        }

        private static string Schluessel(string sDatum, string sBetrag, string sName, string sVwz)
        {
            return sDatum + "\n" + MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sBetrag)) + "\n" + sName + "\n" + sVwz;
        }
    }
}
