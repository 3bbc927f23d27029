namespace Mibelix.Syleno.Db
{
    /// <summary>
    /// Art der Datenbank hinter einer Connection.
    /// </summary>
    public enum eDBType
    {
        /// <summary>SQLite-Datei (*.alfdb9, *.udb)</summary>
        SQLite,
        /// <summary>SQL-Server Datenbank, die eine Steuerdatei (*.alfsql9) nennt</summary>
        SQL_Server
    }

    /// <summary>
    /// Zustände eines RecordSets, wie RecordSet.State() sie liefert.
    /// </summary>
    public enum DDParam
    {
        adStateOpen = 1
    }

    /// <summary>
    /// Typ- und Statuswerte, die in den Tabellen stehen: Aufträge.Typ (Auftrag, AuftragSent),
    /// Aufträge.Status (AuftragNew), Sammelaufträge.Typ (AuftragStatSam), Daten.Typ (Journal).
    /// </summary>
    public enum DbDataType
    {
        /// <summary>Aufträge.Typ: offener, noch nicht gesendeter Auftrag</summary>
        Auftrag = 0,
        /// <summary>Aufträge.Typ: gesendeter Auftrag</summary>
        AuftragSent = 1,
        /// <summary>Aufträge.Status: neu angelegt, noch nicht zum Senden markiert</summary>
        AuftragNew = 0,
        /// <summary>Sammelaufträge.Typ: bei der Bank gespeicherte Sammelaufträge (Bestand)</summary>
        AuftragStatSam = 2,
        /// <summary>Daten.Typ: Protokoll einer Sitzung</summary>
        Journal = 10
    }
}
