/*
 * Holds one user's text and number settings as public get/set properties for XML serialization.
 * Most strings start as "", so a setting missing from the file reads as empty rather than null.
 */
using System;

namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Die Einstellungen (Texte und Zahlen) eines Benutzers; die Schalter stehen in Flags.
    /// XmlSerializer setzt nur, was in der Datei steht, daher gelten die Startwerte hier für
    /// Dateien ohne das Element.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// For strings that start as "", a value saved as empty cannot be told apart from one
        /// missing in the file, so readers must treat "" as not set.
        /// </summary>
        public string AktivKontoID { get; set; } = "";
        public string PdfPath { get; set; } = "";
        public string StartSeite { get; set; } = "";
        public string LastPage { get; set; } = "";
        public string UmsVorZeitraum { get; set; } = "";
        public string Skonto { get; set; } = "";
        public string MenuFavs { get; set; } = "";
        /// <summary>
        /// Layout and UmsZeilen are the only strings with a non-empty start value, "Standard" and
        /// "1", which a file without these elements keeps.
        /// </summary>
        public string Layout { get; set; } = "Standard";
        public string UmsZeilen { get; set; } = "1";
        public string UmsZahlVWZHinzu { get; set; } = "";
        public string UmsZahlBetragAb { get; set; } = "";
        public string UmsRegelAnwAuf { get; set; } = "";
        public string DruckBereich { get; set; } = "";
        public string DruckDarstellung { get; set; } = "";
        public string DruckLayout { get; set; } = "";
        public string LogZeitraum { get; set; } = "";
        public string PathLogfile { get; set; } = "";
        public string PathBackup { get; set; } = "";
        public string PathBackupMan { get; set; } = "";
        public string PathBackupKomplett { get; set; } = "";
        /// <summary>
        /// BackupAnz and BackupNr are strings like the rest of this block, so code using them as
        /// numbers has to parse them and handle the empty start value.
        /// </summary>
        public string BackupAnz { get; set; } = "";
        public string BackupNr { get; set; } = "";
        public string BackupWarn { get; set; } = "";
        public string BackupManLast { get; set; } = "";
        public string ExADOPath { get; set; } = "";
        public string ExCSVPath { get; set; } = "";
        public string ExMT940Path { get; set; } = "";
        public string ExQIFPath { get; set; } = "";
        public string ExDepotPath { get; set; } = "";
        public string ExADOAutoPath { get; set; } = "";
        public string ExPathArchiv { get; set; } = "";
        public string ExOFXPath { get; set; } = "";
        public string ExDATEVPath { get; set; } = "";
        public string ExXMLPath { get; set; } = "";
        public string ExExcelPath { get; set; } = "";
        public string ExCSVTrennz { get; set; } = "";
        public string ExCSVFile { get; set; } = "";
        public string ExMT940File { get; set; } = "";
        public string ExQIFFile { get; set; } = "";
        public string ExDATEVFile { get; set; } = "";
        public string ExCamtFile { get; set; } = "";
        public string ExExcelFile { get; set; } = "";
        public string ImXMLFile { get; set; } = "";
        public string ImQIFFile { get; set; } = "";
        public string ImMT940File { get; set; } = "";
        public string ImCSVFile { get; set; } = "";
        public string ImCAMTFile { get; set; } = "";
        public string ImXMLCopyPath { get; set; } = "";
        public string AutoAbrufArt { get; set; } = "";
        public string AutoAbrufTurnus { get; set; } = "";
        public string EbicsMT940Pfad { get; set; } = "";
        public string EbicsMT940Format { get; set; } = "";
        public string StartGrid1 { get; set; } = "";
        public string StartGrid2 { get; set; } = "";

        /// <summary>
        /// GridFontSize starts at 12, and StartMonate1 and StartMonate2 start at 3. Every other int
        /// starts at 0, which a file without the element keeps.
        /// </summary>
        public int GridFontSize { get; set; } = 12;
        public int StartKonto1 { get; set; }
        public int StartKonto2 { get; set; }
        public int StartMonate1 { get; set; } = 3;
        public int StartMonate2 { get; set; } = 3;
        /// <summary>
        /// Because a missing element also yields 0, code reading these widths cannot tell a stored
        /// 0 from an unset one.
        /// </summary>
        public int StartBreiteLinks { get; set; }
        public int StartBreiteColumn2 { get; set; }
        public int StartEigeneVorlageGrid1 { get; set; }
        public int StartEigeneVorlageGrid2 { get; set; }
        public int StartEigeneVorlBreiteCol1 { get; set; }
        public int StartEigeneVorlBreiteCol2 { get; set; }
        public int FunkMouseOver { get; set; }
        /// <summary>
        /// RowMinHeightAuto is an int rather than a bool, so any integer value survives a save and
        /// load.
        /// </summary>
        public int RowMinHeightAuto { get; set; }
    }
}
