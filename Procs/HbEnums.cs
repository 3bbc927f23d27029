namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Sicherheitsverfahren eines Zugangs (Spalte BankDaten.Sicherheitsmodus). Die Werte sind die
    /// von TorroTo.HbSecModus, weil beide aus derselben Spalte gelesen werden.
    /// </summary>
    public enum HbSecModus
    {
        DDV = 0,
        RDH_1 = 1,
        PinTan = 3,
        RDH_2 = 4,
        RDH_10 = 5,
        RAH_10 = 6,
        RDH_3 = 7,
        RDH_5 = 8,
        RDH_7 = 9,
        RDH_9 = 10,
        RAH_7 = 11,
        RAH_9 = 12,
        RAH_11 = 13,
        RAH_12_PLUS = 14,
        BcsVerfahren30 = 15,
        EBICS = 20,
        HbPayPal = 21,
        SSCPIN_Bank = 22,
    }

    /// <summary>
    /// Sicherheitsmedium eines Zugangs (Spalte BankDaten.Sicherheitsmedium); Werte wie
    /// TorroTo.HbMedium. Auch PIN/TAN-Zugänge stehen oft mit 0 (Datei) in der Datenbank.
    /// </summary>
    public enum HbMedium
    {
        DateiSicherung = 0,
        Chipkarte = 1,
        HbciPinTAN = 2,
    }
}
