using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.Print
{
    /// <summary>
    /// Was gedruckt wird: alle Zeilen der Tabelle, nur die markierten, oder (Umsätze) ein
    /// Zeitraum aus der Datenbank.
    /// </summary>
    public enum DruckBereich
    {
        Alle,
        Markierung,
        Bereich
    }

    /// <summary>
    /// Wie Umsätze gedruckt werden: als Liste oder als Kontoauszug (nach Buchungen geordnet, mit
    /// Anfangs- und Endsaldo).
    /// </summary>
    public enum DruckDarstellung
    {
        Liste,
        Auszug
    }

    /// <summary>
    /// Ausrichtung einer Druckspalte; die Werte sind die von GridColumn.Align.
    /// </summary>
    public enum eHorizontalAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2
    }

    /// <summary>
    /// Die Wahl des Benutzers für einen Druck.
    /// </summary>
    public class DruckOptionen
    {
        public DruckBereich Bereich = DruckBereich.Alle;
        public DruckDarstellung Darstellung = DruckDarstellung.Liste;
        /// <summary>Nur die Zeilen, ohne Details und Teile von Splitbuchungen.</summary>
        public bool Einzeilig = true;
        /// <summary>Der Zeitraum bei Bereich = DruckBereich.Bereich.</summary>
        public MibelixBereich Zeitraum;
        public bool Hochformat = true;
        /// <summary>Falsch, wenn der Benutzer die Wahl abbricht (clsDruck.WähleDruckBereich).</summary>
        public bool Result = true;
    }
}
