/*
 * Enumerations for connection and message status, job kind and dialog kind; status and job-kind
 * members carry explicit numbers from zero.
 */
using System.Runtime.CompilerServices;

namespace Mibelix.Syleno.Hbci
{
    /// MibelixHbciStatus
    public enum MibelixHbciStatus
    {
        Disconnect = 0,
        Connect    = 1,
        Unsent     = 2,
        Sent       = 3,
        Error      = 4,
        Warning    = 5,
        Success    = 6,
        /// <summary>
        /// A dialog whose whole purpose was done (synchronisation, keys locked).
        /// </summary>
        Completed  = 7,
    }

    /// MibelixAuftragsTyp
    public enum MibelixAuftragsTyp
    {
        Abruf       = 0,
        Transaktion = 1,
        Anonym      = 2,
    }

    /// MibelixDialogTyp
    public enum MibelixDialogTyp
    {
        None = 0,
        /// <summary>
        /// Members after None take consecutive implicit values, so Anonym is 1 and TanMediumBez is
        /// 10, and inserting a member shifts every later value.
        /// </summary>
        Anonym,
        BankKeys,
        BankKeysLength,
        Parameter,
        SchluessenSperren,
        Standard,
        Sync,
        SendKeys,
        TAN,
        TanMediumBez,
    }
}
