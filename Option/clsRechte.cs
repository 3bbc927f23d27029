using System;
using System.Collections.Generic;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Die Rechte eines eingeschränkten Benutzers; ein nicht eingeschränkter darf alles.
        /// </summary>
        public enum mibelixRights
        {
            KONTOUMSATZ, UMSATZBESTELLEN, ListSaldo, ListUmsatz, SenderHis, SenderState, ShowKontoStand,
            SplitBuchung, UmsSuche, knAuftrNeu, knPlanLoes, knSaldo,
            mibelixRightAbruf, mibelixRightEinzelAuftrag, mibelixRightManueller
        }

        public static clsRechte Rechte = new clsRechte();
    }

    /// <summary>
    /// Rechte des angemeldeten Benutzers je Konto. Ein eingeschränkter Benutzer hat in der
    /// Tabelle Benutzer eine Zeile (Name, Rechte); Rechte enthält je Zeile
    /// "Recht=KontoID,KontoID…", KontoID 0 steht für alle Konten.
    /// </summary>
    public class clsRechte
    {
        private string mBenutzer = "";
        private readonly Dictionary<MibelixOption.mibelixRights, HashSet<int>> mRechte = new Dictionary<MibelixOption.mibelixRights, HashSet<int>>();

        /// <summary>
        /// Das Konto, dessen Aufträge gerade bearbeitet werden (für HasRight mit KontoID 0).
        /// </summary>
        public int KontoID { get; private set; }
        public string BLZ { get; private set; } = "";
        public string KontoNummer { get; private set; } = "";
        public string UnterKonto { get; private set; } = "";

        public bool IsAdmin { get { return mBenutzer == ""; } }

        /// <summary>
        /// Lädt die Rechte eines eingeschränkten Benutzers aus der Datenbank; ohne Namen ist der
        /// Benutzer nicht eingeschränkt.
        /// </summary>
        public void Laden(Connection db, string sBenutzer)
        {
            mBenutzer = sBenutzer ?? "";
            mRechte.Clear();
            if (IsAdmin) return;
            RecordSet rs = new RecordSet("SELECT Rechte FROM Benutzer WHERE Name = @p0", db, mBenutzer);
            string rechte = rs.EOF ? "" : rs.GetValue("Rechte");
            rs.Close();
            foreach (string zeile in rechte.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] t = zeile.Split('=');
                MibelixOption.mibelixRights recht;
                if (t.Length != 2 || !Enum.TryParse(t[0].Trim(), out recht)) continue;
                HashSet<int> konten = new HashSet<int>();
                foreach (string id in t[1].Split(',')) konten.Add(Mibelix.Syleno.Procs.MibelixProcs.StringToInt(id));
                mRechte[recht] = konten;
            }
        }

        public bool HasRight(MibelixOption.mibelixRights recht, int iKontoID)
        {
            if (IsAdmin) return true;
            HashSet<int> konten;
            if (!mRechte.TryGetValue(recht, out konten)) return false;
            return konten.Contains(0) || konten.Contains(iKontoID == 0 ? KontoID : iKontoID);
        }

        /// <summary>
        /// Ob der Benutzer das Recht für alle Konten hat.
        /// </summary>
        public bool HasRightAll(MibelixOption.mibelixRights recht)
        {
            HashSet<int> konten;
            return IsAdmin || (mRechte.TryGetValue(recht, out konten) && konten.Contains(0));
        }

        public void SetKontoID(int iKontoID, string sBLZ, string sKontoNummer, string sUnterKonto, bool bAnzeigen)
        {
            KontoID = iKontoID;
            BLZ = sBLZ;
            KontoNummer = sKontoNummer;
            UnterKonto = sUnterKonto;
        }
    }
}
