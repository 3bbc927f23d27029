-- HbLeer9.new: the empty user database (SQLite). FixData/make.sh makes it from this file.
-- Every table and column the parts read or write; the text columns follow the SQL Server
-- definitions of 025 MibelixConvert (nvarchar there, TEXT here). Numbers default to 0 and
-- texts to '', as the code compares with "= 0" and "= ''". Programs set the IDs themselves
-- (GetMax/FindLastID + 1); an insert without ID gets the next one.

CREATE TABLE Optionen (
    Version     INTEGER DEFAULT 0,
    Passwort    TEXT DEFAULT '',
    Benutzer    TEXT DEFAULT '',
    Zusatz      TEXT DEFAULT '',
    DbId        INTEGER DEFAULT 0
);
INSERT INTO Optionen (Version, Passwort, Benutzer, Zusatz) VALUES (900, '', '', '');

CREATE TABLE Benutzer (
    ID          INTEGER PRIMARY KEY,
    Name        TEXT DEFAULT '',
    Pwd         TEXT DEFAULT '',
    Rechte      TEXT DEFAULT '',
    Medien      TEXT DEFAULT '',
    Zusatz      TEXT DEFAULT ''
);

CREATE TABLE BankDaten (
    ID                      INTEGER PRIMARY KEY,
    Flags                   INTEGER DEFAULT 0,
    Bankleitzahl            TEXT DEFAULT '',
    BankName                TEXT DEFAULT '',
    Benutzerkennung         TEXT DEFAULT '',
    KundenID                TEXT DEFAULT '',
    MediumName              TEXT DEFAULT '',
    Kommunikationsadresse   TEXT DEFAULT '',
    Port                    INTEGER DEFAULT 0,
    HBCIVersion             INTEGER DEFAULT 0,
    Sicherheitsmodus        INTEGER DEFAULT 0,
    Sicherheitsmedium       INTEGER DEFAULT 0,
    SicherheitsDatei        TEXT DEFAULT '',
    KeyLen                  INTEGER DEFAULT 0,
    PIN                     TEXT DEFAULT '',
    Versionen               TEXT DEFAULT '',
    BPD                     TEXT DEFAULT '',
    BPDVersion              INTEGER DEFAULT 0,
    UPDVersion              INTEGER DEFAULT 0,
    GVs                     TEXT DEFAULT '',
    TAN                     TEXT DEFAULT '',
    TANVerfahren            TEXT DEFAULT '',
    TANVerfErlaubt          TEXT DEFAULT '',
    TANMediumBez            TEXT DEFAULT '',
    TANMedien               TEXT DEFAULT '',
    FreistellBetrag         TEXT DEFAULT '',
    INIBriefDatum           TEXT DEFAULT '',
    INIBriefUhrzeit         TEXT DEFAULT '',
    BankKey1                TEXT DEFAULT '',
    BankKey2                TEXT DEFAULT '',
    EbicsVersion            TEXT DEFAULT '',
    HostID                  TEXT DEFAULT '',
    Zusatz                  TEXT DEFAULT ''
);

CREATE TABLE Konten (
    ID                      INTEGER PRIMARY KEY,
    Nr                      INTEGER DEFAULT 0,
    BankID                  INTEGER DEFAULT 0,
    Gruppe                  INTEGER DEFAULT 0,
    Flags                   INTEGER DEFAULT 0,
    OnlineKonto             INTEGER DEFAULT 0,
    KontoTyp                INTEGER DEFAULT 0,
    Abruf                   INTEGER DEFAULT 0,
    NurErlaubteGVs          INTEGER DEFAULT 0,
    KontoNummer             TEXT DEFAULT '',
    UnterKonto              TEXT DEFAULT '',
    BLZ_Konto               TEXT DEFAULT '',
    KontoName               TEXT DEFAULT '',
    Name                    TEXT DEFAULT '',
    Strasse                 TEXT DEFAULT '',
    Ort                     TEXT DEFAULT '',
    IBAN                    TEXT DEFAULT '',
    BIC                     TEXT DEFAULT '',
    KundenID                TEXT DEFAULT '',
    KontoWährung            TEXT DEFAULT '',
    Kontoproduktbezeichnung TEXT DEFAULT '',
    KontolimitArt           TEXT DEFAULT '',
    KontolimitBetrag        TEXT DEFAULT '',
    KontolimitWährung       TEXT DEFAULT '',
    Saldo                   TEXT DEFAULT '',
    SaldoVorgemerkt         TEXT DEFAULT '',
    Kreditlinie             TEXT DEFAULT '',
    BetragVerfügbar         TEXT DEFAULT '',
    GVs                     TEXT DEFAULT '',
    UmsStand                TEXT DEFAULT '',
    DAStand                 TEXT DEFAULT '',
    TUStand                 TEXT DEFAULT '',
    SaldoStand              TEXT DEFAULT '',
    SaldoDatum              TEXT DEFAULT '',
    SaldoZeit               TEXT DEFAULT '',
    SaldoAbruf              TEXT DEFAULT '',
    SaldoAbrufZeit          TEXT DEFAULT '',
    KontoMax                TEXT DEFAULT '',
    KontoMin                TEXT DEFAULT '',
    AuszugDatum             TEXT DEFAULT '',
    AuszugNext              TEXT DEFAULT '',
    AuszugTurnus            INTEGER DEFAULT 0,
    AuszugPfad              TEXT DEFAULT '',
    AnlageGrenze            TEXT DEFAULT '',
    Icon                    TEXT DEFAULT '',
    Medien                  TEXT DEFAULT '',
    Notiz                   TEXT DEFAULT '',
    Sollzins                TEXT DEFAULT '',
    Habenzins               TEXT DEFAULT '',
    Ueberziehungszins       TEXT DEFAULT '',
    KontoInfos              TEXT DEFAULT '',
    EbicsOrders             TEXT DEFAULT '',
    BenutzerMedien          TEXT DEFAULT '',
    PIN                     TEXT DEFAULT ''
);

CREATE TABLE Gruppen (
    ID          INTEGER PRIMARY KEY,
    Nr          INTEGER DEFAULT 0,
    Typ         INTEGER DEFAULT 0,
    Name        TEXT DEFAULT ''
);

CREATE TABLE Umsätze (
    ID                  INTEGER PRIMARY KEY,
    KontoID             INTEGER DEFAULT 0,
    BuchungsID          TEXT DEFAULT '',
    AuftID              INTEGER DEFAULT 0,
    UmbID               INTEGER DEFAULT 0,
    Kategorie           INTEGER DEFAULT 0,
    Kostenstelle        INTEGER DEFAULT 0,
    Flags               INTEGER DEFAULT 0,
    LeseStatus          INTEGER DEFAULT 0,
    EditStatus          INTEGER DEFAULT 0,
    Steuer              INTEGER DEFAULT 0,
    Einnahme            INTEGER DEFAULT 0,
    AuszugNummer        INTEGER DEFAULT 0,
    SeitenNummer        INTEGER DEFAULT 0,
    GVCode              TEXT DEFAULT '',
    KontoNummer         TEXT DEFAULT '',
    KontoWährung        TEXT DEFAULT '',
    BLZ_Konto           TEXT DEFAULT '',
    Name                TEXT DEFAULT '',
    Währung             TEXT DEFAULT '',
    Betrag              TEXT DEFAULT '',
    SaldoVor            TEXT DEFAULT '',
    SaldoNach           TEXT DEFAULT '',
    Vwz                 TEXT DEFAULT '',
    Notiz               TEXT DEFAULT '',
    Buchungsdatum       TEXT DEFAULT '',
    Wertstellungsdatum  TEXT DEFAULT '',
    AuswDatum           TEXT DEFAULT '',
    Buchungstext        TEXT DEFAULT '',
    BuchungsSchlüssel   TEXT DEFAULT '',
    Primanota           TEXT DEFAULT '',
    Referenz            TEXT DEFAULT '',
    Bankreferenz        TEXT DEFAULT '',
    Datei               TEXT DEFAULT '',
    Regeln              TEXT DEFAULT '',
    Netto               TEXT DEFAULT '',
    Gebuehr             TEXT DEFAULT '',
    EndToEndId          TEXT DEFAULT '',
    Zusatz              TEXT DEFAULT '',
    MandatsRef          TEXT DEFAULT '',
    GläubigerID         TEXT DEFAULT '',
    SEPA                TEXT DEFAULT '',
    Name_Original       TEXT DEFAULT '',
    Vwz_Original        TEXT DEFAULT ''
);

CREATE TABLE UmsZusatz (
    ID                  INTEGER PRIMARY KEY,
    KontoID             INTEGER DEFAULT 0,
    Typ                 INTEGER DEFAULT 0,
    Kategorie           INTEGER DEFAULT 0,
    Kostenstelle        INTEGER DEFAULT 0,
    BuchungsID          TEXT DEFAULT '',
    KontoNummer         TEXT DEFAULT '',
    BLZ_Konto           TEXT DEFAULT '',
    Betrag              TEXT DEFAULT '',
    SaldoVor            TEXT DEFAULT '',
    SaldoNach           TEXT DEFAULT '',
    Name                TEXT DEFAULT '',
    Vwz                 TEXT DEFAULT '',
    Wertstellungsdatum  TEXT DEFAULT '',
    Buchungsdatum       TEXT DEFAULT '',
    AuswDatum           TEXT DEFAULT '',
    Notiz               TEXT DEFAULT '',
    BuchungsText        TEXT DEFAULT '',
    EditStatus          INTEGER DEFAULT 0
);

CREATE TABLE OffeneUmsätze (
    ID                  INTEGER PRIMARY KEY,
    KontoID             INTEGER DEFAULT 0,
    Typ                 INTEGER DEFAULT 0,
    Status              INTEGER DEFAULT 0,
    AuftID              INTEGER DEFAULT 0,
    Kategorie           INTEGER DEFAULT 0,
    Buchungsdatum       TEXT DEFAULT '',
    Wertstellungsdatum  TEXT DEFAULT '',
    KontoNummer         TEXT DEFAULT '',
    KontoWährung        TEXT DEFAULT '',
    BLZ_Konto           TEXT DEFAULT '',
    UnterKonto          TEXT DEFAULT '',
    BankLand            TEXT DEFAULT '',
    Name                TEXT DEFAULT '',
    Währung             TEXT DEFAULT '',
    Betrag              TEXT DEFAULT '',
    Vwz                 TEXT DEFAULT '',
    Notiz               TEXT DEFAULT ''
);

CREATE TABLE Kategorien (
    ID          INTEGER PRIMARY KEY,
    Kategorie   TEXT DEFAULT '',
    Einnahmen   INTEGER DEFAULT 0,
    Zusatz      TEXT DEFAULT ''
);

CREATE TABLE Kostenstellen (
    ID          INTEGER PRIMARY KEY,
    Nr          INTEGER DEFAULT 0,
    Parent      INTEGER DEFAULT 0,
    Flags       INTEGER DEFAULT 0,
    Einnahmen   INTEGER DEFAULT 0,
    Name        TEXT DEFAULT ''
);

CREATE TABLE Aufträge (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Typ             INTEGER DEFAULT 0,
    Status          INTEGER DEFAULT 0,
    Flags           INTEGER DEFAULT 0,
    SammelID        INTEGER DEFAULT 0,
    BestandID       INTEGER DEFAULT 0,
    KategorieID     INTEGER DEFAULT 0,
    SendDirekt      INTEGER DEFAULT 0,
    Turnus          INTEGER DEFAULT 0,
    AusfTag         INTEGER DEFAULT 0,
    Kennung         TEXT DEFAULT '',
    EmpfKonto       TEXT DEFAULT '',
    EmpfBLZ         TEXT DEFAULT '',
    BankLand        TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    Währung         TEXT DEFAULT '',
    Name            TEXT DEFAULT '',
    Vwz             TEXT DEFAULT '',
    AusfDatum       TEXT DEFAULT '',
    DatumVon        TEXT DEFAULT '',
    DatumBis        TEXT DEFAULT '',
    TextSchl        TEXT DEFAULT '',
    Zeiteinheit     TEXT DEFAULT '',
    AuftragsID      TEXT DEFAULT '',
    Memo            TEXT DEFAULT '',
    TAN             TEXT DEFAULT '',
    ErrText         TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    Zeit            TEXT DEFAULT '',
    Signatur        TEXT DEFAULT '',
    GläubigerID     TEXT DEFAULT '',
    Mandatsref      TEXT DEFAULT '',
    EndToEndId      TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT ''
);

CREATE TABLE Sammelaufträge (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Typ             INTEGER DEFAULT 0,
    Status          INTEGER DEFAULT 0,
    Flags           INTEGER DEFAULT 0,
    Turnus          INTEGER DEFAULT 0,
    Anzahl          INTEGER DEFAULT 0,
    Kennung         TEXT DEFAULT '',
    NextTermin      TEXT DEFAULT '',
    Name            TEXT DEFAULT '',
    Währung         TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    AusfDatum       TEXT DEFAULT '',
    RefNr           TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    Zeit            TEXT DEFAULT '',
    AuftragsID      TEXT DEFAULT '',
    GläubigerID     TEXT DEFAULT '',
    Sequenz         TEXT DEFAULT '',
    Xml             TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT ''
);

CREATE TABLE SammelEinzel (
    ID              INTEGER PRIMARY KEY,
    SammelID        INTEGER DEFAULT 0,
    Kategorie       INTEGER DEFAULT 0,
    Kennung         TEXT DEFAULT '',
    BLZ_Empf        TEXT DEFAULT '',
    Konto_Empf      TEXT DEFAULT '',
    Name            TEXT DEFAULT '',
    Währung         TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    Vwz             TEXT DEFAULT '',
    TextSchl        TEXT DEFAULT '',
    NextTermin      TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT '',
    Mandatsref      TEXT DEFAULT '',
    EndToEndId      TEXT DEFAULT ''
);

CREATE TABLE Zahlungen (
    ID              INTEGER PRIMARY KEY,
    SammelID        INTEGER DEFAULT 0,
    Turnus          INTEGER DEFAULT 0,
    Flags           INTEGER DEFAULT 0,
    Kennung         TEXT DEFAULT '',
    Währung         TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    Vwz             TEXT DEFAULT '',
    TextSchl        TEXT DEFAULT '',
    Erstmals        TEXT DEFAULT '',
    NextTermin      TEXT DEFAULT '',
    Letztmals       TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    Daten           TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT '',
    EndToEndId      TEXT DEFAULT '',
    Mandatsref      TEXT DEFAULT '',
    MwSt            TEXT DEFAULT '',
    Zuletzt         TEXT DEFAULT ''
);

CREATE TABLE Zahlungsverkehr (
    ID                  INTEGER PRIMARY KEY,
    KontoID             INTEGER DEFAULT 0,
    Anzahl              INTEGER DEFAULT 0,
    Flags               INTEGER DEFAULT 0,
    Betrag              TEXT DEFAULT '',
    AuftragsId          TEXT DEFAULT '',
    GutLast             TEXT DEFAULT '',
    AusführungsDatum    TEXT DEFAULT '',
    ErstellDatum        TEXT DEFAULT '',
    Einreichername      TEXT DEFAULT '',
    ZusatzInfo          TEXT DEFAULT '',
    DateiId             TEXT DEFAULT '',
    HashWert            TEXT DEFAULT '',
    Zusatz              TEXT DEFAULT ''
);

CREATE TABLE Bestand (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Typ             INTEGER DEFAULT 0,
    Status          INTEGER DEFAULT 0,
    Flags           INTEGER DEFAULT 0,
    Kategorie       INTEGER DEFAULT 0,
    Turnus          INTEGER DEFAULT 0,
    AusfTag         INTEGER DEFAULT 0,
    Aenderbar       INTEGER DEFAULT 0,
    Loeschbar       INTEGER DEFAULT 0,
    Kennung         TEXT DEFAULT '',
    EmpfKonto       TEXT DEFAULT '',
    EmpfBLZ         TEXT DEFAULT '',
    Name            TEXT DEFAULT '',
    Währung         TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    Textschl        TEXT DEFAULT '',
    Vwz             TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    AusfDatum       TEXT DEFAULT '',
    AuftragsID      TEXT DEFAULT '',
    Erstmals        TEXT DEFAULT '',
    Zeiteinheit     TEXT DEFAULT '',
    Letztmals       TEXT DEFAULT '',
    Memo            TEXT DEFAULT '',
    EndToEndId      TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT '',
    Abgleich        TEXT DEFAULT '',
    BuchungsID      TEXT DEFAULT ''
);

CREATE TABLE Planung (
    ID              INTEGER PRIMARY KEY,
    Betrag          TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    Erstmals        TEXT DEFAULT '',
    Zeiteinheit     TEXT DEFAULT '',
    Letztmals       TEXT DEFAULT '',
    Individuell     TEXT DEFAULT '',
    Anpassung       TEXT DEFAULT '',
    AutoZeit        TEXT DEFAULT '',
    Zusatz1         TEXT DEFAULT '',
    Zusatz2         TEXT DEFAULT ''
);

CREATE TABLE Rechnungen (
    ID              INTEGER PRIMARY KEY,
    Skonto          TEXT DEFAULT '',
    SkontoDatum     TEXT DEFAULT '',
    Faellig         TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    AuftragDatum    TEXT DEFAULT ''
);

CREATE TABLE Regeln (
    ID              INTEGER PRIMARY KEY,
    Regel           TEXT DEFAULT '',
    Daten           TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT ''
);

CREATE TABLE Empfänger (
    ID              INTEGER PRIMARY KEY,
    Name            TEXT DEFAULT '',
    KontoNummer     TEXT DEFAULT '',
    Bankleitzahl    TEXT DEFAULT '',
    BankName        TEXT DEFAULT '',
    BankOrt         TEXT DEFAULT '',
    Strasse         TEXT DEFAULT '',
    Ort             TEXT DEFAULT '',
    Telefon         TEXT DEFAULT '',
    Notiz           TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    Skonto          TEXT DEFAULT '',
    Memo            TEXT DEFAULT '',
    Betrag          TEXT DEFAULT '',
    Vwz             TEXT DEFAULT '',
    Mandatsref      TEXT DEFAULT ''
);

CREATE TABLE Farben (
    ID              INTEGER PRIMARY KEY,
    Name            TEXT DEFAULT '',
    Typ             INTEGER DEFAULT 0,
    Ref             INTEGER DEFAULT 0,
    Farbe           INTEGER DEFAULT 0
);

CREATE TABLE Daten (
    ID              INTEGER PRIMARY KEY,
    Typ             INTEGER DEFAULT 0,
    Flag            INTEGER DEFAULT 0,
    Datum           TEXT DEFAULT '',
    Zeit            TEXT DEFAULT '',
    Titel           TEXT DEFAULT '',
    Daten           TEXT DEFAULT '',
    SQL             TEXT DEFAULT '',
    Key             TEXT DEFAULT ''
);

CREATE TABLE Auszüge (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Flags           INTEGER DEFAULT 0,
    Auszugsnummer   INTEGER DEFAULT 0,
    InDb            INTEGER DEFAULT 0,
    Jahr            TEXT DEFAULT '',
    Erstellart      TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    DatumVon        TEXT DEFAULT '',
    DatumBis        TEXT DEFAULT '',
    Auszug          TEXT DEFAULT '',
    InfoRechnung    TEXT DEFAULT '',
    InfoKunde       TEXT DEFAULT '',
    AuszugName      TEXT DEFAULT ''
);

CREATE TABLE Depot (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Anzahl          TEXT DEFAULT '',
    Saldo           TEXT DEFAULT '',
    Waehrung        TEXT DEFAULT '',
    WKN             TEXT DEFAULT '',
    ISIN            TEXT DEFAULT '',
    WPName          TEXT DEFAULT '',
    WPArt           TEXT DEFAULT '',
    KursPreis       TEXT DEFAULT '',
    KursWaehrung    TEXT DEFAULT '',
    KursDatum       TEXT DEFAULT '',
    KursZeit        TEXT DEFAULT '',
    KursBoerse      TEXT DEFAULT '',
    KaufPreis       TEXT DEFAULT '',
    KaufDatum       TEXT DEFAULT '',
    Qualifier       TEXT DEFAULT '',
    Saldo_Code      TEXT DEFAULT '',
    xchgWaehrung1   TEXT DEFAULT '',
    xchgWaehrung2   TEXT DEFAULT '',
    xchgKurs        TEXT DEFAULT '',
    Gebuehren       TEXT DEFAULT ''
);

CREATE TABLE DepotOrder (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Status          INTEGER DEFAULT 0,
    AuftragsID      TEXT DEFAULT '',
    Ordernummer     TEXT DEFAULT '',
    WKN             TEXT DEFAULT '',
    ISIN            TEXT DEFAULT '',
    WPName          TEXT DEFAULT '',
    Boerse          TEXT DEFAULT '',
    Menge           TEXT DEFAULT '',
    Kaufpreis       TEXT DEFAULT '',
    Einheit         TEXT DEFAULT '',
    Waehrung        TEXT DEFAULT '',
    LimitMenge      TEXT DEFAULT '',
    LimitArt        TEXT DEFAULT '',
    LimitStatus     TEXT DEFAULT '',
    Gueltigkeit     TEXT DEFAULT '',
    GueltDatum      TEXT DEFAULT '',
    Sonder          TEXT DEFAULT '',
    Zusatz          TEXT DEFAULT '',
    Fon             TEXT DEFAULT '',
    OrderID         TEXT DEFAULT '',
    Datum           TEXT DEFAULT '',
    Zeit            TEXT DEFAULT ''
);

CREATE TABLE DepotVerlauf (
    ID              INTEGER PRIMARY KEY,
    KontoID         INTEGER DEFAULT 0,
    Anzahl          TEXT DEFAULT '',
    Saldo           TEXT DEFAULT '',
    KursPreis       TEXT DEFAULT '',
    Datum           TEXT DEFAULT ''
);
