using Mibelix.Syleno.Login;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Datenbank-Hilfen des Hauptprogramms (die Sende-Seite hat ihr eigenes Send.clsDb). Die
    /// Teile, die die geöffnete Benutzerdatenbank (User.Db) brauchen, stehen in
    /// Sitzung/clsDb.Sitzung.cs.
    /// </summary>
    public static partial class clsDb
    {
        /// <summary>
        /// Werte von Daten.Typ für die Einträge des Hauptprogramms. Andere Teile belegen 8, 10
        /// (Protokoll), 20 (Umsatzfilter), 30/31 (Auswertungen), 99 (Archiv), 120 (Importe) und 997
        /// (Sitzung der Auswertungen).
        /// </summary>
        public enum mibelixTabelleID
        {
            /// <summary>4-Augen-Prinzip: verschlüsselt "KEIN4AUGEN" schaltet es aus</summary>
            tbDaten4Augen = 40,
            /// <summary>Benutzer bei Buchung/Senden vermerken ("UserBuch", "UserSend")</summary>
            tbDatenAB = 41,
            /// <summary>Stammordner der Kontoauszüge ("root" oder leer = Standardordner)</summary>
            tbDatenAuszugRoot = 42,
            /// <summary>Stammordner der Belege zu Umsätzen</summary>
            tbDatenBelegRoot = 43,
            /// <summary>Einstellungen der Umsatzvorschau ("Name~Wert", durch Tab getrennt)</summary>
            tbDatenUmsVorschau = 44,
            /// <summary>Die eigene Gläubiger-ID für SEPA-Lastschriften</summary>
            tbDatenGID = 45,
            /// <summary>Die E-Mail-Adresse der Lizenz, mit der die Datenbank zuletzt benutzt wurde</summary>
            tbDatenEMail = 46
        }

        /// <summary>
        /// Der volle Pfad der Datenbank des Benutzers mit der ID aus der Benutzerliste; "", wenn
        /// es den Benutzer dort nicht gibt.
        /// </summary>
        public static string DatenbankName(int UserID)
        {
            if (UserList.Items.Count == 0) UserList.Fill();
            foreach (UserData u in UserList.Items)
            {
                if (u.UserID == UserID) return u.DbPath ?? "";
            }
            return "";
        }
    }
}
