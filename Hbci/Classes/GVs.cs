namespace Mibelix.Syleno.Hbci.Classes
{
    using System;
    using System.Runtime.CompilerServices;
    using Mibelix.Syleno.Option;
    using Mibelix.Syleno.Parser;
    using Log = Mibelix.Syleno.Procs.Log;

    internal static class GVs
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Einzelüberweisung anhand des SEPA-Datensatzes in XML
        /// </summary>
        /// <param name="bpd">BPD der Bank.</param>
        /// <param name="auftragsDaten">Auftragsdaten im MibelixAuftrag-Format</param>
        /// <returns>Segment mit der Aufbereitung in SEPA-Format</returns>
        /// <remarks>SEPA</remarks>
        public static MibelixSegment HKCCS(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
        {
            var seg = new MibelixSegment("HKCCS", bpd);
            Log.AddValue("HKCCS", "BeginGenerateHKCCS");
            SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
            // The ordering account has to be set before the SEPA XML is generated and embedded.
            var xml = clsSepa.GeneriereSepaXmlEinzel(auftragsDaten, bpd);
            Log.AddValue("Betrag", auftragsDaten.Betrag.Wert);

            // Binary data in the segment is prefixed with its length between @ signs, e.g.
            // "@1234@" followed by the XML's UTF-8 bytes; the count is in bytes, and the message
            // carries one character per byte.
            byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(xml);
            string laengenKopf = "@" + xmlBytes.Length.ToString() + "@";
            string sepaSegment = laengenKopf + System.Text.Encoding.Latin1.GetString(xmlBytes);

            seg.SetValue(Elements.Cin, sepaSegment);
            // The pain descriptor from the bank parameters names the SEPA format the embedded XML
            // is expected to follow.
            seg.SetValue(Elements.CIPainId, bpd.SepaPainDescriptor);

            return seg;
        }

        /// <summary>
        ///     Kontoumsätze für einen Zeitraum anfordern.
        /// </summary>
        /// <param name="bpd">BPD der Bank.</param>
        /// <param name="auftragsDaten">Auftragsdaten im MibelixAuftrag-Format</param>
        /// <param name="vonDatum">Beginn des Zeitraums</param>
        /// <param name="bisDatum">Ende des Zeitraums</param>
        /// <returns>Segment mit der Umsatzanfrage</returns>
        public static MibelixSegment HKKAZ(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string vonDatum, string bisDatum)
        {
            var seg = new MibelixSegment("HKKAZ", bpd);
            Log.AddValue("HKKAZ", "Start");
            SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);

            // "N" asks for the given account only, not all accounts of the user.
            seg.SetValue(Elements.CAllAccounts, "N");
            seg.SetValue(Elements.CDatFrom, vonDatum);
            seg.SetValue(Elements.CDatTo, bisDatum);

            return seg;
        }

        /// <summary>
        ///     Kontostandverlangen.
        /// </summary>
        /// <param name="bpd">BPD der Bank.</param>
        /// <param name="auftragsDaten">Auftragsdaten im MibelixAuftrag-Format</param>
        /// <returns>Segment mit der Saldenabfrage</returns>
        public static MibelixSegment HKSAL(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
        {
            var seg = new MibelixSegment("HKSAL", bpd);
            SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
            seg.SetValue(Elements.CAllAccounts, "N");

            return seg;
        }

        #endregion

        #region Methods

        private static void SetzeAuftraggeberKonto(MibelixSegment seg, MibelixBPD bpd, MibelixAuftrag auftragsDaten)
        {
            // HKKAZ hat bestimmte Versionen nur mit nationalem Layout.
            // IBAN-Struktur ist ab Version 7 verfügbar.
            if (seg.Kennung == "HKKAZ" && seg.Version < 7)
            {
                SetzeNationaleKontoverbindung(seg, auftragsDaten);
                return;
            }

            seg.SetValue(Elements.CAccountId, SubElements.CIban, auftragsDaten.Konto.IBAN);
            seg.SetValue(Elements.CAccountId, SubElements.CBic, auftragsDaten.Konto.BIC);

            // IBAN and BIC are always set first; the national account number and bank code are
            // added beside them only when the bank parameters allow it with "J".
            if (!string.IsNullOrEmpty(bpd.NationaleKontoVerbindungErlaubt))
            {
                if (bpd.NationaleKontoVerbindungErlaubt == "J")
                {
                    SetzeNationaleKontoverbindung(seg, auftragsDaten);
                }
                else if (string.IsNullOrEmpty(auftragsDaten.Konto.IBAN))
                {
                    MibelixOption.Warnung(@"IBAN leer", seg.Kennung);
                }
            }
        }

        private static void SetzeNationaleKontoverbindung(MibelixSegment seg, MibelixAuftrag auftragsDaten)
        {
            seg.SetValue(Elements.CAccountId, SubElements.CNumber, auftragsDaten.Konto.Nummer);
            seg.SetValue(Elements.CAccountId, SubElements.CBlz, auftragsDaten.Konto.BLZ);
            // 280 is the fixed country code written with the national account layout.
            seg.SetValue(Elements.CAccountId, SubElements.CCountrycode, "280");

            // The subaccount is optional and is written only when non-empty.
            if (!string.IsNullOrEmpty(auftragsDaten.Konto.Unterkonto))
            {
                seg.SetValue(Elements.CAccountId, SubElements.CSubaccount, auftragsDaten.Konto.Unterkonto);
            }
        }

        #endregion
    }
}
