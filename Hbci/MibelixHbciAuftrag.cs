/*
 * Holds one HBCI order: the input data, the request message built from it, and the reply results.
 * GeneriereAuftragsSegment picks the order segment by Kennung, wraps it in a PIN/TAN or file
 * message depending on the access, and appends a TAN request segment when TANIsNeeded says so. The
 * finished message is stored in AuftragsNachricht. Reply parsing fills StatusSegmente,
 * AntwortSegmente, Status and the transaction lists, and MeldungsTexte reads the HIRMS texts back
 * out.
 */
using System;
using System.Collections.Generic;

using Mibelix.Syleno.Parser;
using Log = Mibelix.Syleno.Procs.Log;


namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// beschreibt einen HBCI-Auftrag an die Bank
    /// </summary>
    public class MibelixHbciAuftrag
    {
        /// <summary>Aufträge.Status eines offenen Auftrags: Sign = zum Senden markiert.</summary>
        public enum eStatus
        {
            Sign = 1,
        }

        /// <summary>
        /// The lists are readonly and exposed only through getters, so callers can add to them but
        /// never replace them; MeldungsTexte reads the status list.
        /// </summary>
        private readonly List<MibelixStatusSegment> m_StatusSegmente = new List<MibelixStatusSegment>();
        private readonly List<MibelixSegment> m_AntwortSegmente = new List<MibelixSegment>();
        /// <summary>
        /// Starts as an empty order, so GeneriereAuftragsSegment finds a value unless a caller sets
        /// null through AuftragsDaten.
        /// </summary>
        private MibelixAuftrag m_AuftragsDaten = new MibelixAuftrag();

        public MibelixNachrichtBase AntwortNachricht { get; set; }

        public MibelixNachricht AuftragsNachricht { get; set; }

        /// <summary>
        ///Umsätze des Kontos
        /// </summary>
        public List<MibelixUmsatz> UmsaetzeSparkonto { get; set; }

        /// <summary>
        ///Umsätze des Kontos
        /// </summary>
        public List<MibelixUmsatz> UmsaetzeKreditkartenKonto { get; set; }

        /// <summary>
        /// Only HIRMS texts are collected here; HIRMG messages are left out.
        /// </summary>
        public string MeldungsTexte
        {
            get
            {
                string Melden = "";

                // aus HIRMS
                foreach (MibelixStatusSegment StatusSeg in m_StatusSegmente)
                {
                    if (StatusSeg.Kennung == "HIRMS")
                    {
                        foreach (MibelixStatusElement StatusElem in StatusSeg.StatusElemente)
                        {
                            // Each element adds one line "text (code)"; for example, text "OK"
                            // with code "0020" gives "OK (0020)" followed by a newline.
                            Melden += StatusElem.Text + " (" + StatusElem.Code + ")" + Environment.NewLine;
                        }
                    }
                }

                // Without HIRMS segments this is an empty string, never null.
                return Melden;
            }
        }

        /// <summary>
        /// Passed unchanged, together with BisDatum, only to the HKKAZ builder.
        /// </summary>
        public string VonDatum { get; set; }

        public string BisDatum { get; set; }

        public MibelixAuftrag AuftragsDaten
        {
            get { return this.m_AuftragsDaten; }
            set { this.m_AuftragsDaten = value; }
        }

        public List<MibelixStatusSegment> StatusSegmente
        {
            get { return this.m_StatusSegmente; }
        }

        public List<MibelixSegment> AntwortSegmente
        {
            get { return this.m_AntwortSegmente; }
        }

        public string Kennung { get; set; }

        public MibelixAuftragsTyp Typ { get; set; }

        public string Text { get; set; }

        public string TAN { get; set; }

        /// <summary>
        /// Reply evaluation moves this between Success, Warning and Error.
        /// </summary>
        public MibelixHbciStatus Status { get; set; }

        public MibelixSegment TanSegment { get; set; }

        public bool DoAufsetzPunkt { get; set; }

        public bool HasTanToSend { get; set; }

        /// <summary>
        /// Builds the message for this order: the order segment, then a TAN request segment when
        /// PIN/TAN needs one. Returns false, leaving AuftragsNachricht unchanged, for order types
        /// with no builder.
        /// </summary>
        internal bool GeneriereAuftragsSegment(MibelixBPD bpd, MibelixSendData SendData, MibelixZugang zugang, MibelixTANVerfahren aktivesTANVerfahren)
        {
            if (this.AuftragsDaten != null && this.AuftragsDaten.Konto != null)
            {
                // The account name is appended only when both the order data and its account
                // exist, giving for example "<segment text> für Girokonto".
                this.Text = HbciSegmente.GetSegmentText(this.Kennung) + " für " + this.AuftragsDaten.Konto.Name;
            }
            else
            {
                this.Text = HbciSegmente.GetSegmentText(this.Kennung);
            }

            // Reset on every build, so a flag from an earlier build does not carry over.
            HasTanToSend = false;

            MibelixSegment seg = null;
            // Only HKCCS, HKKAZ and HKSAL have builders here; any other Kennung leaves seg null.
            switch (this.Kennung)
            {
                case Segmente.HKCCS:
                    seg = Classes.GVs.HKCCS(bpd, this.m_AuftragsDaten);
                    break;
                case Segmente.HKKAZ:
                    seg = Classes.GVs.HKKAZ(bpd, this.m_AuftragsDaten, this.VonDatum, this.BisDatum);
                    break;
                case Segmente.HKSAL:
                    seg = Classes.GVs.HKSAL(bpd, this.m_AuftragsDaten);
                    break;
            }
            // This also catches a builder that returns null for a known Kennung.
            if (seg == null)
            {
                Log.Add("Fehler beim Erzeugen des Segments " + this.Kennung);
                // Returning here, before the assignment at the end, keeps any earlier
                // AuftragsNachricht.
                return false;
            }

            MibelixNachricht AuftrN;
            if (zugang.IsPinTan)
            {
                AuftrN = new MibelixNachrichtPinTan(zugang, SendData, bpd);
            }
            else
            {
                AuftrN = new MibelixNachrichtDatei(zugang, SendData, bpd);
            }
            // The order segment always comes first, and the TAN request segment follows it.
            AuftrN.Segmente.Add(seg);

            if (zugang.IsPinTan)
            {
                // File or card access never gets a TAN request segment.
                if (TANIsNeeded(bpd, this.Kennung) == true)
                {
                    Log.Info("HKTAN6/7: SCA: TAN-Anfrage generieren");
                    MibelixSegment Hktan4 = clsTAN.MakeHKTAN4(bpd, this.Kennung, aktivesTANVerfahren, zugang);
                    // A missing TAN segment is only logged, and the message is still sent without
                    // it.
                    if (Hktan4 == null)
                    {
                        Log.Add("HKTAN-Segment = null !!");
                    }
                    else
                    {
                        AuftrN.Segmente.Add(Hktan4);
                    }
                }
            }

            // The message is published only once it is complete, so readers never see a half-built
            // one.
            this.AuftragsNachricht = AuftrN;
            return true;
        }

        /// <summary>
        /// Without bank parameter data, account statements, balance and SEPA transfer orders are
        /// assumed to need a TAN.
        /// </summary>
        private bool TANIsNeeded(MibelixBPD bpd, string kennung)
        {
            // Once any bank parameter segments are loaded, the bank's own parameters decide, even
            // for the four kinds listed below.
            if (bpd.Segmente.Count > 0)
            {
                // Uses the order's own Kennung; the only caller passes that same value as kennung.
                return bpd.TANIsNeeded(this.Kennung);
            }
            else
            {
                if (kennung == Segmente.HKKAZ
                    || kennung == Segmente.HKCAZ
                    || kennung == Segmente.HKSAL
                    || kennung == Segmente.HKCCS)
                {
                    return true;
                }
            }
            // With empty bank parameter data, every other kind is treated as needing no TAN.
            return false;
        }
    }
}
