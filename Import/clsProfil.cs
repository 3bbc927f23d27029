using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Eine Feldzuordnung des CSV-Imports: Trennzeichen, Kopfzeilen, Datumsformat und je Feld
    /// die Spalte (1 = erste, 0 = keine). Gespeichert als Zeile in Daten (Typ 121): Titel der
    /// Name, Key die Importart, Daten die Zeilen "Name=Wert".
    /// </summary>
    public class clsProfil
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public Global.eImport Art { get; set; }
        public char Trenner { get; set; } = ';';
        public int Kopfzeilen { get; set; } = 1;
        public string Datumsformat { get; set; } = "dd.MM.yyyy";
        public Dictionary<string, int> Spalten { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Eine Zuordnung für die Art: die Felder in der Reihenfolge der Spalten.
        /// </summary>
        public clsProfil(Global.eImport art)
        {
            Art = art;
            string[] aFelder = Felder(art);
            for (int i = 0; i < aFelder.Length; i++) Spalten[aFelder[i]] = i + 1;
        }

        /// <summary>
        /// Die Felder, die eine Importart aus CSV liest; bei den Listen sind es die Spalten ihrer
        /// Tabelle (Empfänger, OffeneUmsätze, Depot).
        /// </summary>
        public static string[] Felder(Global.eImport art)
        {
            switch (art)
            {
                case Global.eImport.Zahlung:
                    return new[] { "Name", "IBAN", "BIC", "Betrag", "Verwendungszweck", "Ausführungsdatum", "Mandatsreferenz", "Mandatsdatum", "EndToEndId" };
                case Global.eImport.Empfänger:
                    return new[] { "Name", "KontoNummer", "Bankleitzahl", "BankName", "Strasse", "Ort", "Telefon", "Notiz", "Betrag", "Vwz", "Mandatsref" };
                case Global.eImport.Mandat:
                    return new[] { "Name", "KontoNummer", "Mandatsref", "Datum" };
                case Global.eImport.Kategorien:
                    return new[] { "Kategorie", "Einnahmen" };
                case Global.eImport.OPOS:
                    return new[] { "Buchungsdatum", "Name", "Vwz", "Betrag", "Währung", "KontoNummer", "BLZ_Konto" };
                case Global.eImport.Depot:
                    return new[] { "WPName", "WKN", "ISIN", "Anzahl", "KursPreis", "KursWaehrung", "KursDatum", "Saldo", "Waehrung" };
                default:
                    return new[] { "Buchungsdatum", "Wertstellungsdatum", "Name", "Verwendungszweck", "Betrag", "Währung", "IBAN", "BIC", "Buchungstext" };
            }
        }

        /// <summary>
        /// Der Wert des Feldes in einer Zeile, "" wenn es keiner Spalte zugeordnet ist.
        /// </summary>
        public string Wert(string[] aZeile, string sFeld)
        {
            int i;
            if (!Spalten.TryGetValue(sFeld, out i) || i < 1 || i > aZeile.Length) return "";
            return aZeile[i - 1];
        }

        /// <summary>
        /// Die gespeicherte Zuordnung, null wenn es sie nicht gibt.
        /// </summary>
        public static clsProfil Laden(Connection db, int id)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = @p0 AND Typ = @p1", db, id, Global.TypProfil))
            {
                if (rs.EOF) return null;
                clsProfil p = new clsProfil((Global.eImport)MibelixProcs.StringToInt(rs.GetValue("Key")));
                p.ID = id;
                p.Name = rs.GetValue("Titel");
                foreach (string z in rs.GetValue("Daten").Split('\n'))
                {
                    int i = z.IndexOf('=');
                    if (i < 1) continue;
                    string sWert = z.Substring(i + 1);
                    switch (z.Substring(0, i))
                    {
                        case "Trennzeichen": p.Trenner = sWert == "TAB" ? '\t' : (sWert.Length > 0 ? sWert[0] : ';'); break;
                        case "Kopfzeilen": p.Kopfzeilen = MibelixProcs.StringToInt(sWert); break;
                        case "Datumsformat": p.Datumsformat = sWert; break;
                        default: p.Spalten[z.Substring(0, i)] = MibelixProcs.StringToInt(sWert); break;
                    }
                }
                return p;
            }
        }

        /// <summary>
        /// Schreibt die Zuordnung (neu oder über ihre ID) und gibt die ID zurück.
        /// </summary>
        public int Speichern(Connection db)
        {
            List<string> l = new List<string>();
            l.Add("Trennzeichen=" + (Trenner == '\t' ? "TAB" : Trenner.ToString()));
            l.Add("Kopfzeilen=" + Kopfzeilen.ToString());
            l.Add("Datumsformat=" + Datumsformat);
            foreach (KeyValuePair<string, int> kv in Spalten) l.Add(kv.Key + "=" + kv.Value.ToString());
            string sDaten = string.Join("\n", l);
            if (ID > 0 && db.Execute("UPDATE Daten SET Titel = @p0, Daten = @p1, Key = @p2 WHERE ID = @p3 AND Typ = @p4", Name, sDaten, ((int)Art).ToString(), ID, Global.TypProfil) > 0)
                return ID;
            ID = db.GetMax("ID", "Daten") + 1;
            db.Execute("INSERT INTO Daten (ID, Typ, Titel, Daten, Key, Datum) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                ID, Global.TypProfil, Name, sDaten, ((int)Art).ToString(), MibelixProcs.TodayHbci());
            return ID;
        }

        /// <summary>
        /// Die gespeicherten Zuordnungen einer Importart: ID, Name.
        /// </summary>
        public static List<KeyValuePair<int, string>> Liste(Connection db, Global.eImport art)
        {
            List<KeyValuePair<int, string>> l = new List<KeyValuePair<int, string>>();
            using (RecordSet rs = new RecordSet("SELECT ID, Titel FROM Daten WHERE Typ = @p0 AND Key = @p1 ORDER BY Titel", db, Global.TypProfil, ((int)art).ToString()))
            {
                while (!rs.EOF)
                {
                    l.Add(new KeyValuePair<int, string>(rs.GetLong("ID"), rs.GetValue("Titel")));
                    rs.MoveNext();
                }
            }
            return l;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
