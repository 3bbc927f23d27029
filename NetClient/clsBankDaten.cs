using System.Collections.Generic;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Ein Zugang (EBICS oder PayPal) in einem Sendevorgang, mit seinen Konten und der Zahl
    /// ihrer Aufträge.
    /// </summary>
    public class clsBankDaten
    {
        /// <summary>Wo die EBICS-Schlüssel liegen.</summary>
        public enum eMedium
        {
            Disk,
            Chip
        }

        public int BankID { get; set; }
        public string BankName { get; set; } = "";
        public HbSecModus Modus { get; set; }
        public eMedium Medium { get; set; }
        public int AnzAuftr { get; set; }
        public List<KontoDaten> Konten { get; } = new List<KontoDaten>();
    }

    /// <summary>
    /// Die Zugänge eines Sendevorgangs und sein Stand: Requests Aufträge insgesamt, Progress
    /// davon erledigt; CancelSend bricht nach dem laufenden Zugang ab.
    /// </summary>
    public class clsBanken : List<clsBankDaten>
    {
        public int Requests { get; set; }
        public int Progress { get; set; }
        public bool SendActive { get; set; }
        public bool CancelSend { get; set; }
    }
}
