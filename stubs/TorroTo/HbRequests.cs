// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): the
// requests (Hb.Request), one per queued order, with the answer the bank gave to it.
using System.Collections.Generic;
using Mibelix.Syleno.Hbci;
using MibelixHbSegment9;
using TorroTo;

namespace MibelixHbParser9
{
    /// <summary>Eine Anfrage an die Bank: der Auftrag aus der Datenbank (RequestId) und seine Antwort.</summary>
    public class clsRequestDaten
    {
        private readonly clsAuftragsDaten mDaten;

        internal clsRequestDaten(int requestId, string kennung, clsAuftragsDaten daten, eAuftragTyp art)
        {
            RequestId = requestId;
            Kennung = kennung;
            mDaten = daten;
            mDaten.Kennung = kennung;
            Auftrag = art;
        }

        /// <summary>ID des Auftrags (Aufträge.ID); negativ: automatische Anfrage für das Konto -RequestId.</summary>
        public int RequestId { get; private set; }

        public string Kennung { get; private set; }

        public HbStatus Status { get; internal set; } = HbStatus.HbUnsent;

        public eAuftragTyp Auftrag { get; private set; }

        public string TAN { get; set; } = "";

        /// <summary>Die Antwortsegmente der Bank zu dieser Anfrage (ohne Rückmeldungen).</summary>
        internal List<MibelixSegment> Antworten { get; } = new List<MibelixSegment>();

        /// <summary>Rückmeldungen der Bank zu dieser Anfrage, "Text (Code)" je Zeile.</summary>
        public string Meldungen { get; internal set; } = "";

        /// <summary>Der höchste Rückmeldecode der Bank zu dieser Anfrage.</summary>
        public int Code { get; internal set; }

        /// <summary>Die Einzelaufträge eines Sammelauftrags.</summary>
        internal List<clsAuftragsDaten> Einzel { get; } = new List<clsAuftragsDaten>();

        /// <summary>Das SEPA-Format einer fertig übergebenen SEPA-Nachricht (SendDirekt).</summary>
        internal string Descriptor { get; set; } = "";

        /// <summary>Die Zahlungsverkehrsdatei einer Freigabe oder Löschung.</summary>
        internal clsZVDaten Datei { get; set; }

        /// <summary>Der Auftrag, wie ihn der Kern gesendet hat (014).</summary>
        internal MibelixHbciAuftrag HbciAuftrag { get; set; }

        public int AntwortCount
        {
            get { return Antworten.Count; }
        }

        /// <summary>Antwortsegment Nummer i (ab 1).</summary>
        public clsSegment get_Antwort(ref int i)
        {
            return i >= 1 && i <= Antworten.Count ? new clsSegment(Antworten[i - 1]) : null;
        }

        public clsAuftragsDaten get_AuftragDaten()
        {
            return mDaten;
        }
    }

    /// <summary>Die Anfragen des Dialogs, ab 1 gezählt.</summary>
    public class clsRequests
    {
        private readonly List<clsRequestDaten> mListe = new List<clsRequestDaten>();

        public clsRequestDaten this[int i]
        {
            get { return i >= 1 && i <= mListe.Count ? mListe[i - 1] : null; }
        }

        public int Count
        {
            get { return mListe.Count; }
        }

        internal int Add(clsRequestDaten r)
        {
            mListe.Add(r);
            return mListe.Count;
        }

        internal void Clear()
        {
            mListe.Clear();
        }

        internal List<clsRequestDaten> Liste
        {
            get { return mListe; }
        }
    }
}
