using System;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Die Datenbank des angemeldeten Benutzers, aus der die Freischaltung bezahlt werden kann;
    /// das Programm setzt sie bei der Anmeldung.
    /// </summary>
    public static class Database
    {
        public static Connection Db;

        /// <summary>
        /// Ob ein Benutzer mit offener Datenbank angemeldet ist.
        /// </summary>
        public static bool Login()
        {
            return Db != null && Db.State() == Connection.ConnectionStates.odbcOpen;
        }
    }
}
