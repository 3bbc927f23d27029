namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Die Datenelemente (und -gruppen) der Segmente, wie sie die Dialoge setzen und lesen. Wo ein
    /// Element in welchem Segment steht, sagt HbciLayout; der Zahlenwert hat keine Bedeutung.
    /// Die Namen mit Unterstrich und Nummer sind die der Schlüsselsegmente (HKIDN/HKSAK).
    /// </summary>
    public enum Elements
    {
        Unbekannt = 0,
        // Nachrichtenkopf, Identifikation, Verarbeitungsvorbereitung, Synchronisierung
        BezugsSegmentNr, Kreditinstitutskennung, Kundensystemkennung, Kundensystemstatus, HBCI_Version,
        Bankparameterversion, Userparameterversion, Sprachkennung, ProdBez, ProdVer, Synchronisierungsmodus, SystemID,
        // Schlüssel (HKISA, HKSAK)
        Sicherheitsapplikation_Kennung, Sicherheitsapplikation, Sicherheitsverf_PIN, Kennung_Zertstelle_Verschluesselung,
        _121, _126, _127, _128, _147, _87, _205, _191, _190, _282,
        // TAN (HKTAN/HITAN, HKTAB/HITAB, HKTSY), PIN-Änderung
        TAN_Prozess, GeschaeftsvorfallCode, Zusatzwerte, Auftragsreferenz, Einzelschritt, Bezeichnung_des_TAN_Mediums,
        Challenge, Anzahl_anzuzeigender_TAN_Medien, TAN_Medienklasse_4_0, TANEinsatzoption, TANMedienListe,
        ATC_Cryptogramm, TAN, TAN_Kartennummer, TAN_Kartenfolgenummer, HE_HKTSY_Parameter, PIN_neu,
        // Konto und Aufträge (HKSAL, HKKAZ, HKCCS, HISPA, HIKAZ)
        CAccountId, CAllAccounts, CDatFrom, CDatTo, CIPainId, Cin, Kontoverbindung,
        StatementOfAccount, StatementOfRsrvdAccount,
        // Bestand rückgabefähiger SEPA-Lastschriften (HIDSB, HIDSBS), wie 015 sie liest
        DatumRueckgabe, Empfaengername, Ziel_IBAN_BIC, Auftraggeber_IBAN_BIC, Verwendungszweck, Betrag, StatusCodeRueckgabe,
        Mandatsreferenz, Creditor_Identifier, UmsZeitraum, BuchDat, RgltName, Zweck, EC, Gegenkonto, Buchungstext, SEPAREF,
        MANDREF, GLAEUBREF, AutraegeId,
    }
}
