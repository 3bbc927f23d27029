/*
 * Saves a payment entered in the form, either as an open bank order or, for an offline account, as
 * bookings. Speichere checks the inputs in a fixed order; for art codes starting with "Off" it
 * hands over to Buche, otherwise it inserts one row into Aufträge with the business code from
 * Kennung. Buche and Gegenbuchung create bookings through BucheUmsatz, which inserts into Umsätze
 * and moves the account balance, and then pair the two bookings with Verknuepfe.
 * EmpfaengerAusUmsatz separately copies a booking's counterparty into Empfänger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Art eines Auftrags in Aufträge.Typ: offen (noch nicht gesendet) oder gesendet.
    /// </summary>
    public enum AuftragsTypEnum
    {
        atOpen = 0,
        atSent = 1
    }

    /// <summary>
    /// Status eines offenen Auftrags in Aufträge.Status: tsTaken ist erfasst und wird mit dem
    /// nächsten Senden geschickt (so schreiben ihn auch Import und EBICS).
    /// </summary>
    public enum AuftragsStatusEnum
    {
        tsNew = 0,
        tsTaken = 1
    }

    /// <summary>
    /// Speichert eine erfasste Zahlung: online als offenen Auftrag (Aufträge), bei einem
    /// Offline-Konto als Buchung (Umsätze).
    /// </summary>
    public static class clsZahlung
    {
        public static string ArtText(string sArt)
        {
            // Any code not listed here, including an empty one, falls through to "Überweisung".
            switch (sArt)
            {
                case "Echt": return "Echtzeitüberweisung";
                case "DA": return "Dauerauftrag";
                case "TU": return "Terminüberweisung";
                case "Umb": return "Umbuchung";
                case "Aus": return "Auslandsüberweisung";
                case "Last": return "Lastschrift";
                case "OffAus": return "Auszahlung";
                case "OffEin": return "Einzahlung";
                case "OffUmb": return "Umbuchung (offline)";
            }
            return "Überweisung";
        }

        public static bool IstOffline(string sArt)
        {
            // The prefix check is case-sensitive, so only "OffAus", "OffEin" and "OffUmb" from
            // this set count as offline.
            return sArt.StartsWith("Off");
        }

        /// <summary>
        /// Der Geschäftsvorfall, mit dem die Bank den Auftrag bekommt.
        /// </summary>
        public static string Kennung(string sArt)
        {
            // Offline codes and unknown codes get HKCCS, but Speichere branches off offline codes
            // before it calls Kennung.
            switch (sArt)
            {
                case "Echt": return "HKIPZ";
                case "DA": return "HKCDE";
                case "TU": return "HKCSE";
                case "Umb": return "HKCUM";
                case "Aus": return "HKAOM";
                case "Last": return "HKDSE";
            }
            return "HKCCS";
        }

        /// <summary>
        /// "" wenn gespeichert, sonst was fehlt.
        /// </summary>
        public static string Speichere(Connection db, string sArt, KontoDaten konto, string sName, string sIBAN, string sBIC,
            string sBetrag, string sVwz, DateTime? datum, int iTurnus, string sMandat, string sGlaeubigerID, IEnumerable<KontoDaten> konten)
        {
            // The amount is parsed before any other check, so zero or a negative value is rejected
            // even for offline bookings.
            double betrag = MibelixProcs.BetragWert(sBetrag);
            if (konto == null) return "Bitte wählen Sie ein Konto.";
            if (betrag <= 0) return "Bitte geben Sie einen Betrag an.";
            // The offline branch comes before the name and IBAN checks, so an offline booking
            // needs neither; without a date it is booked on today.
            if (IstOffline(sArt)) return Buche(db, sArt, konto, sName, sIBAN, betrag, sVwz, datum ?? DateTime.Today, konten);
            if (sName.Trim() == "") return "Bitte geben Sie den Namen an.";
            if (sIBAN.Trim() == "") return "Bitte geben Sie die IBAN an.";
            if (sArt == "Last" && (sMandat.Trim() == "" || sGlaeubigerID == "")) return "Eine Lastschrift braucht Mandatsreferenz und Gläubiger-ID.";
            // Only scheduled transfers and standing orders require a date; other kinds may leave
            // it empty, and ausf then stays "".
            if ((sArt == "TU" || sArt == "DA") && datum == null) return "Bitte geben Sie das Datum der Ausführung an.";

            string ausf = datum == null ? "" : MibelixProcs.ConvDate2Hbci(datum.Value);
            // A standing order stores its date as DatumVon, monthly ("M") with iTurnus and AusfTag
            // as day of month, e.g. the 15th gives AusfTag 15; other kinds store it as AusfDatum.
            // The IBAN loses all spaces and is uppercased, and mandate and creditor ID are written
            // only for a Lastschrift.
            db.Execute("INSERT INTO Aufträge (KontoID, Typ, Status, Kennung, Name, EmpfKonto, EmpfBLZ, Betrag, Währung, Vwz, AusfDatum, "
                + "DatumVon, Turnus, Zeiteinheit, AusfTag, Mandatsref, GläubigerID, Datum, Zeit, Signatur) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)",
                konto.KontoID, (int)AuftragsTypEnum.atOpen, (int)AuftragsStatusEnum.tsTaken, Kennung(sArt), sName.Trim(),
                sIBAN.Replace(" ", "").ToUpperInvariant(), sBIC.Trim().ToUpperInvariant(), MibelixProcs.Betrag2String(betrag), "EUR", sVwz.Trim(),
                sArt == "DA" ? "" : ausf, sArt == "DA" ? ausf : "", sArt == "DA" ? iTurnus : 0, sArt == "DA" ? "M" : "",
                sArt == "DA" && datum != null ? datum.Value.Day : 0, sArt == "Last" ? sMandat.Trim() : "", sArt == "Last" ? sGlaeubigerID : "",
                MibelixProcs.TodayHbci(), MibelixProcs.NowHbci(), clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, false));
            return "";
        }

        /// <summary>
        /// Eine Buchung auf einem Offline-Konto; eine Umbuchung bucht auf das eigene Konto mit der
        /// angegebenen IBAN gegen.
        /// </summary>
        private static string Buche(Connection db, string sArt, KontoDaten konto, string sName, string sIBAN, double betrag, string sVwz, DateTime datum, IEnumerable<KontoDaten> konten)
        {
            KontoDaten ziel = null;
            // Only an offline transfer needs a target account; deposits and withdrawals touch the
            // source account alone.
            if (sArt == "OffUmb")
            {
                string iban = sIBAN.Replace(" ", "").ToUpperInvariant();
                // The IBAN match ignores spaces and case and excludes the source account, so
                // naming the source account's own IBAN gives the error message.
                ziel = konten.FirstOrDefault(k => k.IBAN.Replace(" ", "").ToUpperInvariant() == iban && k.KontoID != konto.KontoID);
                if (ziel == null) return "Bitte geben Sie die IBAN eines Ihrer anderen Konten an.";
            }
            // A deposit books the amount as positive; a withdrawal or transfer books it as
            // negative on the source account.
            int id = BucheUmsatz(db, konto.KontoID, sArt == "OffEin" ? betrag : -betrag, sName, sVwz, datum, 0);
            // The counter booking is written first with UmbID = id and the source account's text
            // as name; Verknuepfe then points the source booking at it, so both rows reference
            // each other.
            if (ziel != null) Verknuepfe(db, id, BucheUmsatz(db, ziel.KontoID, betrag, konto.ToString(), sVwz, datum, id));
            return "";
        }

        /// <summary>
        /// Die Gegenbuchung eines Umsatzes auf einem Offline-Konto (Menü der Umsatzliste "umb:KontoID");
        /// beide Umsätze verweisen über UmbID aufeinander.
        /// </summary>
        public static void Gegenbuchung(Connection db, int iUmsID, int iKontoID)
        {
            double betrag;
            string sName, sVwz, sDatum;
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = @p0", db, iUmsID))
            {
                // An unknown booking ID returns without booking anything.
                if (rs.EOF) return;
                betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                sName = rs.GetValue("Name");
                sVwz = rs.GetValue("Vwz");
                sDatum = rs.GetValue("Buchungsdatum");
            }
            // The amount is negated for the other account, e.g. -50.00 on the original becomes
            // +50.00 on iKontoID with the same booking date and text.
            Verknuepfe(db, iUmsID, BucheUmsatz(db, iKontoID, -betrag, sName, sVwz, MibelixProcs.ConvHbci2Date(sDatum), iUmsID));
        }

        /// <summary>
        /// Übernimmt Name und Bankverbindung eines Umsatzes als Empfänger, wenn es ihn mit dieser
        /// Kontonummer noch nicht gibt.
        /// </summary>
        public static void EmpfaengerAusUmsatz(Connection db, int iUmsID)
        {
            using (RecordSet rs = new RecordSet("SELECT Name, KontoNummer, BLZ_Konto FROM Umsätze WHERE ID = @p0", db, iUmsID))
            {
                // Bookings without a counterparty name are not copied.
                if (rs.EOF || rs.GetValue("Name").Trim() == "") return;
                // A match needs both name and account number, so the same name with another
                // account number creates a second entry.
                using (RecordSet e = new RecordSet("SELECT ID FROM Empfänger WHERE Name = @p0 AND KontoNummer = @p1", db, rs.GetValue("Name").Trim(), rs.GetValue("KontoNummer")))
                {
                    if (!e.EOF) return;
                }
                db.Execute("INSERT INTO Empfänger (ID, Name, KontoNummer, Bankleitzahl, Datum) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    db.GetMax("ID", "Empfänger") + 1, rs.GetValue("Name").Trim(), rs.GetValue("KontoNummer"), rs.GetValue("BLZ_Konto"), MibelixProcs.TodayHbci());
            }
        }

        private static void Verknuepfe(Connection db, int iUmsID, int iUmbID)
        {
            // This sets only one direction of the link; callers call it once for each side or pass
            // the partner ID to BucheUmsatz.
            db.Execute("UPDATE Umsätze SET UmbID = @p0 WHERE ID = @p1", iUmbID, iUmsID);
        }

        /// <summary>
        /// Bucht einen Umsatz (gelesen, für die Auswertung aktiv) und rechnet die Salden des Kontos ab
        /// seinem Datum neu; der Saldo des Kontos ändert sich um den Betrag. Gibt die ID zurück.
        /// </summary>
        private static int BucheUmsatz(Connection db, int iKontoID, double betrag, string sName, string sVwz, DateTime datum, int iUmbID)
        {
            string d = MibelixProcs.ConvDate2Hbci(datum);
            // IDs are the current maximum plus one, so they depend on no concurrent writer
            // inserting in between.
            int id = db.GetMax("ID", "Umsätze") + 1;
            // The date fills booking, value and evaluation date (@p8 used three times); BuchungsID
            // is the date followed by the ID padded to eight digits, e.g. ID 42 gives d +
            // "00000042". Einnahme is 1 only for a positive amount.
            db.Execute("INSERT INTO Umsätze (ID, KontoID, BuchungsID, UmbID, Name, Vwz, Betrag, Währung, Buchungsdatum, Wertstellungsdatum, AuswDatum, Einnahme, LeseStatus) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p8, @p8, @p9, @p10)",
                id, iKontoID, d + id.ToString("D8"), iUmbID, sName.Trim(), sVwz.Trim(), MibelixProcs.Betrag2String(betrag), "EUR", d, betrag > 0 ? 1 : 0, 1);
            // Balances of the account's bookings are recalculated from the booking date onward,
            // and then the stored account balance is read.
            MibelixProcs.UmsBerechneSaldoAb(iKontoID, db, d);
            double saldo;
            using (RecordSet rs = new RecordSet("SELECT Saldo FROM Konten WHERE ID = @p0", db, iKontoID))
            {
                // A missing account row counts as a balance of 0, so the new balance becomes the
                // amount itself.
                saldo = rs.EOF ? 0 : MibelixProcs.BetragWert(rs.GetValue("Saldo"));
            }
            db.Execute("UPDATE Konten SET Saldo = @p0 WHERE ID = @p1", MibelixProcs.Betrag2String(saldo + betrag), iKontoID);
            return id;
        }
    }
}
