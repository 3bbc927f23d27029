using System;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Die Kriterien der erweiterten Umsatzsuche (frmUmsFilter) bzw. der Schnellsuche.
    /// Zeitraum: optBereich 0 Bereich (Bereich/BereichNummer), 1 Monat, 2 Tag, 3 von-bis, immer
    /// aufgelöst in Von/Bis. Texte in Großbuchstaben; optText verknüpft Text2 (1 und, 2 und nicht,
    /// 3 oder), Felder wählt die durchsuchten Felder (0 alle … 6 Kategorie). Betrag 0 alle,
    /// 1 Ausgaben, 2 Einnahmen, 3 von-bis, 4 größer, 5 kleiner. Kategorie -10 alle, 0 keine,
    /// -2 Umbuchung. Flag 0 alle Markierungen, -1 ohne, sonst die Farbe. Steuer 0 alle,
    /// 1 nicht steuerrelevant, 2 steuerrelevant.
    /// </summary>
    public class MibelixUmsSuche
    {
        public const int KATEGORIE_ALLE = -10;

        public int optBereich;
        public string Bereich = "";
        public int BereichNummer;
        public DateTime Von;
        public DateTime Bis;

        public string Text = "";
        public string Text2 = "";
        public int optText;
        public int Felder;

        public int Konto;
        public bool Gruppe;
        public int KontoGruppe;

        public int Kategorie = KATEGORIE_ALLE;
        public string Markierung = "";
        public int Flag;

        public int Betrag;
        public double Betrag1;
        public double Betrag2;
        public int Steuer;

        public bool NurUngelesen;
        public bool NurDatei;
        public bool NurLastschrift;
        public bool NurNotAuswertung;

        public MibelixUmsSuche()
        {
            Von = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Bis = Von.AddMonths(1).AddDays(-1);
        }
    }
}
