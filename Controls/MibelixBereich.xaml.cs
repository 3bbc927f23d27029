using System;
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// Auswahl eines Zeitraums relativ zu heute (laufender Monat, Vormonat, letzte 30 Tage,
    /// Quartal, Jahr …, "alle"). Bereich ist der Text, BereichNumber die Nummer des Eintrags
    /// (gespeichert in Filtervorlagen); DatumVonAsDate/DatumBisAsDate sind die Grenzen.
    /// BereichChanged meldet eine Wahl des Benutzers.
    /// </summary>
    public partial class MibelixBereich : UserControl
    {
        /// <summary>
        /// Die Einträge in ihrer Reihenfolge; Jahr0 ("alle") hat keine Datumsgrenzen.
        /// </summary>
        public enum eBereich
        {
            Monat,
            Vormonat,
            Tage30,
            Tage90,
            Quartal,
            Vorquartal,
            Jahr,
            Vorjahr,
            Jahr0
        }

        private static readonly string[] TEXTE =
        {
            "laufender Monat", "Vormonat", "letzte 30 Tage", "letzte 90 Tage", "laufendes Quartal",
            "Vorquartal", "laufendes Jahr", "Vorjahr", "alle"
        };

        public event EventHandler BereichChanged;

        private bool mbEvents = true;

        public MibelixBereich()
        {
            InitializeComponent();
            mbEvents = false;
            foreach (string s in TEXTE) cboBereich.Items.Add(s);
            cboBereich.SelectedIndex = 0;
            mbEvents = true;
        }

        /// <summary>Der Text des gewählten Eintrags; Setzen wählt den Eintrag mit diesem Text.</summary>
        public string Bereich
        {
            get { return TEXTE[BereichNumber]; }
            set
            {
                int i = Array.IndexOf(TEXTE, value);
                if (i > -1) cboBereich.SelectedIndex = i;
            }
        }

        /// <summary>Die Nummer des gewählten Eintrags (eBereich); ungültige Nummern wählen nichts.</summary>
        public int BereichNumber
        {
            get { return cboBereich.SelectedIndex < 0 ? 0 : cboBereich.SelectedIndex; }
            set
            {
                if (value > -1 && value < TEXTE.Length) cboBereich.SelectedIndex = value;
            }
        }

        /// <summary>Wie BereichNumber, ohne BereichChanged auszulösen.</summary>
        public int BereichNumberNoEvents
        {
            set
            {
                mbEvents = false;
                BereichNumber = value;
                mbEvents = true;
            }
        }

        public eBereich BereichAsEnum
        {
            get { return (eBereich)BereichNumber; }
        }

        public DateTime DatumVonAsDate
        {
            get { return Grenzen(BereichAsEnum, DateTime.Today).Item1; }
        }

        public DateTime DatumBisAsDate
        {
            get { return Grenzen(BereichAsEnum, DateTime.Today).Item2; }
        }

        /// <summary>
        /// Erster und letzter Tag des Zeitraums b, von heute aus gesehen.
        /// </summary>
        public static Tuple<DateTime, DateTime> Grenzen(eBereich b, DateTime heute)
        {
            DateTime monat = new DateTime(heute.Year, heute.Month, 1);
            DateTime quartal = new DateTime(heute.Year, (heute.Month - 1) / 3 * 3 + 1, 1);
            DateTime jahr = new DateTime(heute.Year, 1, 1);
            switch (b)
            {
                case eBereich.Vormonat: return Tuple.Create(monat.AddMonths(-1), monat.AddDays(-1));
                case eBereich.Tage30: return Tuple.Create(heute.AddDays(-30), heute);
                case eBereich.Tage90: return Tuple.Create(heute.AddDays(-90), heute);
                case eBereich.Quartal: return Tuple.Create(quartal, quartal.AddMonths(3).AddDays(-1));
                case eBereich.Vorquartal: return Tuple.Create(quartal.AddMonths(-3), quartal.AddDays(-1));
                case eBereich.Jahr: return Tuple.Create(jahr, jahr.AddYears(1).AddDays(-1));
                case eBereich.Vorjahr: return Tuple.Create(jahr.AddYears(-1), jahr.AddDays(-1));
                case eBereich.Jahr0: return Tuple.Create(new DateTime(1900, 1, 1), new DateTime(2999, 12, 31));
                default: return Tuple.Create(monat, monat.AddMonths(1).AddDays(-1));
            }
        }

        private void cboBereich_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtZeitraum.Text = BereichAsEnum == eBereich.Jahr0 ? "" :
                DatumVonAsDate.ToString("dd.MM.yyyy") + " - " + DatumBisAsDate.ToString("dd.MM.yyyy");
            if (mbEvents) BereichChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
