using System.IO;
using System.Text;

using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Crypt
{
    /// <summary>
    /// Die Chipkarte als Sicherheitsmedium: Anmeldung an der Karte im Leser (liest ihre Schlüssel,
    /// die der Bank und ihre Bankdaten), die Bankschlüssel auf die Karte schreiben und der INI-Brief
    /// ihrer Schlüssel.
    /// </summary>
    public class MibelixCryptCardBase
    {
        private readonly Syleno.Misc.MibelixUser mUser;
        private readonly Syleno.Chipcard.MibelixCardReader mReader;
        private readonly Syleno.Chipcard.MibelixChipcard mChipcard;
        private readonly Syleno.Misc.SecMedium mMedium;
        private readonly StringBuilder mLog = new StringBuilder();

        public int Errorcode { get; private set; }

        public string ErrorAsString { get; private set; } = "";

        public string Log
        {
            get { return mLog.ToString(); }
        }

        public MibelixCryptCardBase(Syleno.Misc.MibelixUser user, Syleno.Chipcard.MibelixCardReader reader, Syleno.Chipcard.MibelixChipcard chipcard, Syleno.Misc.SecMedium secMedium)
        {
            mUser = user;
            mReader = reader;
            mChipcard = chipcard;
            mMedium = secMedium;
        }

        /// <summary>Meldet sich an der Karte an und liest sie; false, wenn keine Karte im Leser steckt.</summary>
        public bool Login(bool mitPin)
        {
            if (!mReader.IsCardInserted()) return Fehler(1, "Keine Chipkarte im Lesegerät.");
            if (!mChipcard.Lies(mUser, mMedium)) return Fehler(4, "Die Chipkarte kann nicht gelesen werden.");
            mLog.AppendLine("Login: Karte " + mUser.Benutzerkennung + (mitPin ? " mit PIN" : ""));
            return true;
        }

        /// <summary>Schreibt die Bankschlüssel des Mediums auf die Karte.</summary>
        public bool WriteBankKeys()
        {
            if (!mChipcard.SchreibeBankschluessel(mMedium)) return Fehler(5, "Die Bankschlüssel können nicht auf die Chipkarte geschrieben werden.");
            mLog.AppendLine("WriteBankKeys: Karte " + mUser.Benutzerkennung);
            return true;
        }

        /// <summary>Schreibt den INI-Brief der Kartenschlüssel in den Benutzerordner.</summary>
        public bool IniBrief()
        {
            if (mMedium.UserSign.PublicKey == null) return Fehler(2, "Die Chipkarte liefert keine Schlüssel für den INI-Brief.");
            string datei = Path.Combine(MibelixOption.Paths.CurUser, "IniBrief_" + mUser.Benutzerkennung + ".txt");
            return MibelixDiskBase.SchreibeIniBrief(mUser, mMedium, datei, out string fehler) || Fehler(3, fehler);
        }

        private bool Fehler(int code, string text)
        {
            Errorcode = code;
            ErrorAsString = text;
            mLog.AppendLine("Fehler: " + text);
            return false;
        }
    }
}
