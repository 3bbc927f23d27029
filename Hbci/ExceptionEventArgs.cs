using System;


namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Wird für eine Fehlerbehandlung mit Event verwendet, wo die Datenübergabe für den Exception-Typ noch fehlt.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Speichert den Einstiegsfehler
        /// </summary>
        public Exception Exception { get; set; }
    }
}
