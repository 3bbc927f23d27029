using Mibelix.Syleno.Procs;


namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Speichert die Zugangsdaten zu einem Bank-System.
    /// </summary>
    public class MibelixZugang
    {
        /// <summary>
        /// Bankleitzahl oder Bankidentifikationsnummer
        /// </summary>
        public string BLZ { get; set; }

        /// <summary>
        /// Name des Instituts
        /// </summary>
        public string BankName { get; set; }

        /// <summary>
        /// URL des Bankinstituts
        ///</summary>
        public string URL { get; set; }

        /// <summary>
        /// Port des Bankinstituts
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Benutzerkennung in der Regel die Kartennummer
        /// </summary>
        public string Benutzerkennung { get; set; }

        /// <summary>
        /// Nummer der Chipkarte mit den Sicherheitsschlüsseln. Muss nicht unbedingt gesetzt sein, wenn im Objekt MibelixSendData gesetzt.
        /// </summary>
        public string ChipkartenNummer { get; set; }

        /// <summary>
        /// Kundenkennung in der Regel die Kartennummer
        /// </summary>
        public string KundenID { get; set; }

        /// <summary>
        /// Pfad und Dateiname der Sicherheitsdatei
        /// </summary>
        public string Sicherheitsdatei { get; set; }

        /// <summary>
        /// Versionsnummer von Bank-Parameter-Daten
        /// </summary>
        public int BPDVersion { get; set; }

        /// <summary>
        /// Versionsnummer von User-Parameter-Daten
        /// </summary>
        public int UPDVersion { get; set; }

        /// <summary>
        /// Version des zugegriffenen Protokolls
        /// </summary>
        public int HbciVersion { get; set; }

        /// <summary>
        /// KundenSystemID
        /// </summary>
        public string KundenSystemID { get; set; }

        /// <summary>
        /// SignaturID
        /// </summary>
        public int SignaturID { get; set; }

        /// <summary>
        /// SEPA pain descriptor used for this access.
        /// </summary>
        public string SepaPainDescriptor { get; set; }

        /// <summary>
        /// UPD mit Veränderungen im Zugang registrieren
        /// </summary>
        public bool UPDChanged { get; set; } = false;

        /// <summary>
        /// Zwei-Schritt-TAN-Verfahren verwenden
        /// </summary>
        public bool TANUse2Schritt { get; set; }

        /// <summary>
        /// Kennung des TAN-Verfahrens
        /// </summary>
        public string TANVerfahren { get; set; }

        /// <summary>
        /// bei mehreren TAN-Verfahren notwendige Bezeichnung
        /// </summary>
        public string NameTANVerfahren { get; set; }

        public string TanMediumBezeichnung { get; set; }

        /// <summary>
        /// im Titel der Eingabe-Box angezeigt
        ///</summary>
        public string KontoNameAktuell { get; set; }

        /// <summary>
        /// erlaubte TAN-Verfahren, ":" getrennt, aus :3920:-Element von "HIRMS"
        ///</summary>
        public string TanVerfErlaubt { get; set; }

        /// <summary>
        /// Account list held with this access.
        /// </summary>
        public string Konten { get; set; }

        /// <summary>
        /// von welchem Medium ausgegangen wird, Typ
        ///</summary>
        public HbMedium Medium { get; set; }

        /// <summary>
        /// Sicherheitsverfahren
        /// </summary>
        public HbSecModus Modus { get; set; }

        /// <summary>
        /// <para><see cref="System.Int32"/> welche Modi und Teile für Anmeldung usw. gebraucht werden PRIVAT (97), ZIEL (65)</para>
        /// <para>Wert 1: Kartendatei vorhanden</para>
        /// <para>Wert 2: Zugang zum Bankinstitut vollständig</para>
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// Persönliche Identifikationsnummer PIN
        /// </summary>
        public string PIN { get; set; }

        /// <summary>
        /// PIN state kept for internal use only.
        /// </summary>
        internal string PINEntwertet { get; set; }

        internal string PINProtokoll { get; set; }

        /// <summary>
        /// Bank key length written after the first reply of a dialog; 0 means none were written.
        /// </summary>
        public int KeyLen { get; set; } = 0;

        /// <summary>
        /// Display name of the security method; unlisted methods give an empty string.
        /// </summary>
        public string Verfahren
        {
            get
            {
                switch (this.Modus)
                {
                    case HbSecModus.PinTan:
                        return "HBCI/FinTS PIN/TAN";

                    case HbSecModus.DDV:
                        return "DDV";

                    case HbSecModus.EBICS:
                        return "EBICS";

                    case HbSecModus.RAH_10:
                        return "RAH-10";

                    case HbSecModus.RAH_7:
                        return "RAH-7";

                    case HbSecModus.RAH_9:
                        return "RAH-9";

                    case HbSecModus.RDH_1:
                        return "RDH-1";

                    case HbSecModus.RDH_10:
                        return "RDH-10";

                    case HbSecModus.RDH_2:
                        return "RDH-2";

                    case HbSecModus.RDH_3:
                        return "RDH-3";

                    case HbSecModus.RDH_5:
                        return "RDH-5";

                    case HbSecModus.RDH_7:
                        return "RDH-7";

                    case HbSecModus.RDH_9:
                        return "RDH-9";
                }
                return "";
            }
        }
        /// <summary>
        /// Picks the PIN/TAN message and decryption path instead of the file or card one.
        /// </summary>
        public bool IsPinTan { get { return Modus == HbSecModus.PinTan; } }

        /// <summary>
        /// Display name of the medium; file and card names include ModusName, which is empty for
        /// PIN/TAN.
        /// </summary>
        public string MediumName
        {
            get
            {
                switch (this.Medium)
                {
                    case HbMedium.DateiSicherung:
                        return "Sicherheitsdatei Modus " + ModusName;

                    case HbMedium.HbciPinTAN:
                        return "HBCI/FinTS-PIN/TAN";

                    case HbMedium.Chipkarte:
                        return "Chipkarte mit " + ModusName;
                }
                return "";
            }
        }

        public string ModusName
        {
            get
            {
                switch (this.Modus)
                {
                    case HbSecModus.DDV:
                        return "DDV";

                    case HbSecModus.EBICS:
                        return "EBICS";

                    case HbSecModus.RAH_10:
                        return "RAH-10";

                    case HbSecModus.RAH_7:
                        return "RAH-7";

                    case HbSecModus.RAH_9:
                        return "RAH-9";

                    case HbSecModus.RDH_1:
                        return "RDH-1";

                    case HbSecModus.RDH_10:
                        return "RDH-10";

                    case HbSecModus.RDH_2:
                        return "RDH-2";

                    case HbSecModus.RDH_3:
                        return "RDH-3";

                    case HbSecModus.RDH_5:
                        return "RDH-5";

                    case HbSecModus.RDH_7:
                        return "RDH-7";

                    case HbSecModus.RDH_9:
                        return "RDH-9";
                }
                return "";
            }
        }
    }
}
