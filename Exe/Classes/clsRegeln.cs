using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Die Standard-Kategorien und -Regeln einer neuen Datenbank. Eine Regel ist eine Zeile in
    /// Regeln: Regel = Name, Daten = die Bedingungen "Kürzel~Vergleich~Text", durch Tab getrennt
    /// (Kürzel wie MibelixRegel.RegelKurz: E Name, V Verwendungszweck, K Konto/IBAN, C BLZ/BIC,
    /// T Buchungstext, A irgendwo, BG/B&lt;/B&gt; Betrag; Vergleich 0 = enthält, 1 = ist genau),
    /// Zusatz = die ID der Kategorie, die ein passender Umsatz bekommt. Kategorien stehen als
    /// Pfad "Haupt:Unter" in Kategorien.Kategorie, jede Hauptkategorie mit eigener Zeile.
    /// </summary>
    public static partial class clsRegeln
    {
        /// <summary>Die Standard-Kategorien: Pfad und ob es eine Einnahme ist.</summary>
        private static readonly (string Pfad, bool Einnahme)[] KATEGORIEN =
        {
            ("Gehalt/Lohn", true), ("Kindergeld", true), ("Zinsen", true), ("Erstattungen", true),
            ("Sonstige Einnahmen", true),
            ("Wohnen", false), ("Wohnen:Miete", false), ("Wohnen:Nebenkosten", false), ("Wohnen:Energie", false),
            ("Lebensmittel", false), ("Auto", false), ("Auto:Kraftstoff", false), ("Auto:Versicherung", false),
            ("Auto:Werkstatt", false), ("Versicherungen", false), ("Telefon/Internet", false), ("Freizeit", false),
            ("Urlaub", false), ("Kleidung", false), ("Gesundheit", false), ("Bankgebühren", false),
            ("Bargeld", false), ("Steuern", false), ("Spenden", false), ("Sonstige Ausgaben", false)
        };

        /// <summary>Die Standard-Regeln: Name, Bedingungen (Regeln.Daten) und Kategorie.</summary>
        private static readonly (string Name, string Bedingung, string Kategorie)[] REGELN =
        {
            ("Gehalt", "V~0~Gehalt\tV~0~Lohn", "Gehalt/Lohn"),
            ("Kindergeld", "V~0~Kindergeld", "Kindergeld"),
            ("Miete", "V~0~Miete", "Wohnen:Miete"),
            ("Strom und Gas", "E~0~Stadtwerke", "Wohnen:Energie"),
            ("Tanken", "E~0~Tankstelle", "Auto:Kraftstoff"),
            ("Bargeld", "T~0~Bargeld", "Bargeld"),
            ("Zinsen", "T~0~Zinsen", "Zinsen"),
            ("Kontoführung", "T~0~Entgelt", "Bankgebühren")
        };

        /// <summary>
        /// Legt mit bKategorien die Standard-Kategorien an, dann die Standard-Regeln, deren
        /// Kategorie es gibt. Was es schon gibt (gleicher Pfad, gleicher Regelname), bleibt, wie
        /// es ist.
        /// </summary>
        public static void ImportRegelnStd(Connection db, bool bKategorien)
        {
            if (bKategorien)
            {
                foreach (var k in KATEGORIEN)
                {
                    KategorieID(db, k.Pfad, k.Einnahme, true);
                }
            }
            foreach (var r in REGELN)
            {
                int iKat = KategorieID(db, r.Kategorie, false, false);
                if (iKat == 0) continue;
                using (RecordSet rs = new RecordSet("SELECT * FROM Regeln WHERE Regel = @p0", db, r.Name))
                {
                    if (!rs.EOF) continue;
                }
                db.Execute("INSERT INTO Regeln (ID, Regel, Daten, Zusatz) VALUES (@p0, @p1, @p2, @p3)",
                    db.GetMax("ID", "Regeln") + 1, r.Name, r.Bedingung, iKat.ToString());
            }
            Log.Add("ImportRegelnStd: Kategorien = " + bKategorien.ToString());
        }

        /// <summary>
        /// Die ID der Kategorie mit dem Pfad; fehlt sie, wird sie mit bAnlegen angelegt, sonst 0.
        /// </summary>
        internal static int KategorieID(Connection db, string sPfad, bool bEinnahme, bool bAnlegen)
        {
            using (RecordSet rs = new RecordSet("SELECT ID FROM Kategorien WHERE Kategorie = @p0", db, sPfad))
            {
                if (!rs.EOF) return rs.GetLong("ID");
            }
            if (!bAnlegen) return 0;
            int iID = db.GetMax("ID", "Kategorien") + 1;
            db.Execute("INSERT INTO Kategorien (ID, Kategorie, Einnahmen, Zusatz) VALUES (@p0, @p1, @p2, '')",
                iID, sPfad, bEinnahme ? 1 : 0);
            return iID;
        }
    }
}
