/*
 * Provides static logging helpers and a digit check, plus a wrapper that combines a disk-based and
 * a chipcard-based security medium. Error and log queries are routed to whichever medium the
 * user's Medium selects. The MibelixSecMed constructor builds a single user, chipcard, reader and
 * medium and hands the same instances to the disk, chip and error objects, so changing User.Medium
 * redirects all of them. gsPathAppData must be set before any logging, because it is prefixed
 * directly to the log file names.
 */
using System;
using System.IO;

namespace Mibelix.Syleno.Crypt
{

    public class Global
    {
        /// <summary>
        /// Directory prefix for the log files; no separator is inserted, so it needs a trailing
        /// one.
        /// </summary>
        public static string gsPathAppData;
        public static bool bDDBAC = false;

        /// <summary>
        /// Returns true for an empty string and throws on null. Char.IsNumber also accepts Unicode
        /// numerics beyond 0-9, such as '½'.
        /// </summary>
        public static bool isNumeric(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsNumber(s[i])) return false;
            }
            return true;
        }
            
        #region Log
        /// <summary>
        /// Grows for the lifetime of the process; only WriteLog appends to it, WriteConvertLog does
        /// not.
        /// </summary>
        public static string diskLog = "";

        public static string Log
            { get { return diskLog; } }

        /// <summary>
        /// Each line is a millisecond timestamp, two spaces, then "* section : operation : text".
        /// Chipcard.log is opened in append mode and closed on every call.
        /// </summary>
        public static void WriteLog(string sSection,
            string sOperation, string sText, bool bLog = true)
        {
            string sLog;
            sLog = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ")
					+ "* " + sSection + " : "
                     + sOperation + " : " + sText;
            diskLog += sLog + Environment.NewLine;
            StreamWriter log = 
                new StreamWriter(gsPathAppData + "Chipcard.log", true);
            log.WriteLine(sLog);
            log.Close();
        }

        /// <summary>
        /// Same line format as WriteLog, but written only to DiskConvert.log and not kept in
        /// memory.
        /// </summary>
        public static void WriteConvertLog(string sSection,
            string sOperation, string sText)
        {
            string sLog;
            sLog = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ")
                    + "* " + sSection + " : "
                     + sOperation + " : " + sText;
            StreamWriter log =
                new StreamWriter(gsPathAppData + "DiskConvert.log", true);
            log.WriteLine(sLog);
            log.Close();
        }
        #endregion Log
    }


    /// <summary>
    /// Reads User.Medium on every access, so it follows a later switch of the medium.
    /// </summary>
    public class SecError
    {
        private MibelixCryptCardBase Chip;
        private MibelixDiskBase Disk;
        private Syleno.Misc.MibelixUser User;
        
        public SecError(Syleno.Misc.MibelixUser user, MibelixDiskBase disk, MibelixCryptCardBase chip)
        {
            Chip = chip;
            Disk = disk;
            User = user;
        }

        public int Errorcode
        {
            get
            {
                // Any medium other than Disk is answered by the chip object.
                if (User.Medium == Syleno.Misc.eMedium.Disk) return Disk.Errorcode;
                else return Chip.Errorcode;
            }
        }

        public string ErrorAsString
        {
            get
            {
                if (User.Medium == Syleno.Misc.eMedium.Disk) return Disk.ErrorAsString;
                else return Chip.ErrorAsString;
            }
        }
    }

    /// <summary>
    /// Diese Klasse fasst die Karte und die Festplatte zu einem gemeinsamen
    /// Objekt zusammen, das alle Funktionen von MibelixDiskBase und MibelixCryptCardBase
    /// beinhaltet. Es kann dann leicht umgeschaltet werden, welches Secmedium gerade
    /// aktiv ist.
    /// </summary>
    public class MibelixSecMed
    {
        public Syleno.Chipcard.MibelixCardReader Reader;
        public Syleno.Chipcard.MibelixChipcard Chipcard;
        public MibelixCryptCardBase Chip;
        public MibelixDiskBase Disk;
        public Syleno.Misc.SecMedium secMedium;
        public SecError Error;
        public Mibelix.Syleno.Misc.MibelixUser User { get; set; }

        public int WriteBankKeys(Mibelix.Syleno.Hbci.MibelixNachrichtBase msg)
        {
            // Die Bankschlüssel aus HIISA übernimmt Disk; eine Chipkarte speichert sie auf der Karte.
            int bits = Disk.WriteBankKeys(msg);
            // The chip copy is made only when the disk step returned a positive bit count; the
            // disk result is returned in either case.
            if (bits > 0 && User.Medium == Syleno.Misc.eMedium.Chipkarte) Chip.WriteBankKeys();
            return bits;
        }

        public string Log
        {
            get
            {
                if (User.Medium == Syleno.Misc.eMedium.Disk) return Disk.Log;
                else return Chip.Log;
            }
        }

        /// <summary>
        /// The order matters: Chipcard needs User, Reader needs Chipcard, and Disk and Chip need
        /// both. Because secMedium is passed by ref, Disk may replace it, and Chip receives
        /// whatever the field holds afterwards.
        /// </summary>
        public MibelixSecMed()
        {
            User = new Syleno.Misc.MibelixUser();

            this.Chipcard = new Syleno.Chipcard.MibelixChipcard(User);
            Reader = new Syleno.Chipcard.MibelixCardReader(this.Chipcard);
            secMedium = new Syleno.Misc.SecMedium();
            Disk = new MibelixDiskBase(User, Reader, this.Chipcard, ref secMedium);
            Chip = new MibelixCryptCardBase(User, Reader, this.Chipcard, secMedium);
            Error = new SecError(User, Disk, Chip);
        }

        /// <summary>
        /// The finalizer releases the reader and then drops all references.
        /// </summary>
        ~MibelixSecMed()
        {
            Reader.Dispose();

            User = null;
            this.Chipcard = null;
            Reader = null;
            secMedium = null;
            Disk = null;
            Chip = null;
            Error = null;
        }

        public override string ToString()
        {
            if (User != null)
            {
                if (this.Chipcard != null)
                {
                    string se = User.Benutzerkennung + ": " + this.Chipcard.GetCardVersionAsText(User.CardType);
                    // If the card version text is unknown, the user's SecVersion is shown instead.
                    if(se.Contains("Unbekannt"))
                        se = User.Benutzerkennung  + ": " + User.SecVersion.ToString();

                    return se;
                }
                else return User.Benutzerkennung;
            }
            else return "Null";
        }
    }

    /// <summary>
    /// Handlers return the entered PIN as a string.
    /// </summary>
    public delegate string EnterPINEventHandler(object sender);

    public delegate void ShowInfoEventHandler(object sender, string e);
}
