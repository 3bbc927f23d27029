using System;
using System.Collections.Generic;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Ein Umsatz oder der Teil einer Splitbuchung, wie ihn eine Auswertung zählt. UmsID ist der
    /// Umsatz in Umsätze (bei einem Teil der, zu dem er gehört).
    /// </summary>
    public class AuswUmsatz
    {
        public int ID { get; set; }
        public int UmsID { get; set; }
        public int KontoID { get; set; }
        public bool IsZusatz { get; set; }
        /// <summary>Das Datum, nach dem gezählt wird (JJJJMMTT).</summary>
        public string Datum { get; set; } = "";
        public int Kategorie { get; set; }
        public string Name { get; set; } = "";
        public string Vwz { get; set; } = "";
        public string Notiz { get; set; } = "";
        public double Betrag { get; set; }
        /// <summary>Die Spalte (Zeitraum) der Tabelle, in die er fällt.</summary>
        public int Spalte { get; set; }
    }

    /// <summary>
    /// Eine Zeile des Ergebnisses: Werte je Spalte, ihre Summe und die Umsätze dahinter.
    /// IsSumme kennzeichnet Summenzeilen (Summe, Saldo, Gesamt).
    /// </summary>
    public class AuswZeile
    {
        public string Name { get; set; } = "";
        /// <summary>Kategorie-ID oder Konto-ID der Zeile, sonst 0.</summary>
        public int ID { get; set; }
        public int KontoID { get; set; }
        /// <summary>Einrückung: Unterkategorien haben 1 und mehr.</summary>
        public int Ebene { get; set; }
        public bool IsSumme { get; set; }
        public double[] Werte { get; set; }
        public List<AuswUmsatz> Umsaetze { get; } = new List<AuswUmsatz>();

        public double Summe
        {
            get
            {
                double d = 0;
                foreach (double w in Werte) d += w;
                return d;
            }
        }
    }

    /// <summary>
    /// Das Ergebnis einer Auswertung: die Zeiträume als Spalten und die Zeilen. Mit
    /// Durchschnitt zeigt die Tabelle neben der Summe den Durchschnitt je Spalte. Die Namen der
    /// Spalten sind zugleich die der Tabelle (DataTable) der Seite: ohne Punkt und Schrägstrich.
    /// </summary>
    public class AuswTabelle
    {
        public List<string> Spalten { get; } = new List<string>();
        public List<AuswZeile> Zeilen { get; } = new List<AuswZeile>();
        /// <summary>Die Überschrift der ersten Spalte (Kategorien, Empfänger, Konto, Art).</summary>
        public string Titel { get; set; } = "";
        /// <summary>Die Tabelle listet die Umsätze jeder Zeile (Varianten mit Buchungen).</summary>
        public bool AnzeigeUms { get; set; }
        public bool Notizen { get; set; }
        public bool Durchschnitt { get; set; }
        /// <summary>Hauptkategorien zeigen die Summe mit ihren Unterkategorien.</summary>
        public bool HauptKatSumme { get; set; }
        /// <summary>Kontostände: die Summe über die Spalten hat keinen Sinn, gezeigt wird der letzte Stand.</summary>
        public bool Stand { get; set; }

        /// <summary>
        /// Die Zeile mit diesem Namen, sonst null.
        /// </summary>
        public AuswZeile Zeile(string sName)
        {
            return Zeilen.Find(z => z.Name == sName);
        }

        /// <summary>
        /// Die Überschriften der Tabelle: Titel, die Zeiträume, bei mehreren Summe (Stand) und
        /// Durchschnitt.
        /// </summary>
        public List<string> Kopf()
        {
            List<string> l = new List<string>();
            l.Add(Titel);
            l.AddRange(Spalten);
            if (Spalten.Count > 1) l.Add(Stand ? "Stand" : "Summe");
            if (Durchschnitt && Spalten.Count > 1) l.Add("Durchschnitt");
            return l;
        }

        /// <summary>
        /// Die Zahlen der Zeile unter Kopf (ohne Titel).
        /// </summary>
        public List<double> Werte(AuswZeile z)
        {
            List<double> l = new List<double>(z.Werte);
            if (Spalten.Count > 1) l.Add(Stand ? z.Werte[z.Werte.Length - 1] : z.Summe);
            if (Durchschnitt && Spalten.Count > 1) l.Add(z.Summe / z.Werte.Length);
            return l;
        }

        /// <summary>
        /// Die Daten der Grafik: eine Reihe je Zeile ohne die Summenzeilen, mit bNurSumme nur die
        /// Summenzeilen (auch, wenn es nur sie gibt); Unterkategorien nicht, wenn ihre Hauptkategorie
        /// sie enthält.
        /// </summary>
        public AuswChartDaten ChartDaten(bool bNurSumme)
        {
            AuswChartDaten c = new AuswChartDaten();
            c.Beschriftungen.AddRange(Spalten);
            foreach (AuswZeile z in Zeilen)
            {
                if (z.IsSumme != bNurSumme) continue;
                // Die Hauptkategorien enthalten dann ihre Unterkategorien schon.
                if (HauptKatSumme && z.Ebene > 0) continue;
                c.Reihen.Add(new AuswReihe { Name = z.Name.Trim(), Werte = (double[])z.Werte.Clone() });
            }
            // Gibt es nur Summenzeilen (z.B. ein Kontostand gesamt), zeigt die Grafik sie.
            if (c.Reihen.Count == 0 && !bNurSumme) return ChartDaten(true);
            return c;
        }
    }

    /// <summary>
    /// Eine Reihe der Grafik.
    /// </summary>
    public class AuswReihe
    {
        public string Name { get; set; } = "";
        public double[] Werte { get; set; }

        public double Summe
        {
            get
            {
                double d = 0;
                foreach (double w in Werte) d += w;
                return d;
            }
        }
    }

    /// <summary>
    /// Was MibelixChart zeichnet: die Beschriftungen der x-Achse (Zeiträume) und die Reihen.
    /// </summary>
    public class AuswChartDaten
    {
        public List<string> Beschriftungen { get; } = new List<string>();
        public List<AuswReihe> Reihen { get; } = new List<AuswReihe>();
    }
}
