using System.Collections.Generic;
using System.Linq;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Ein Bankzugang (BankDaten) in einem Sendevorgang, mit den Konten, für die Aufträge
    /// anstehen.
    /// </summary>
    public class clsBank
    {
        public int BankID { get; set; }
        public string BankName { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string URL { get; set; } = "";
        public int HBCIVersion { get; set; }
        public int Flags { get; set; }
        public string KundenID { get; set; } = "";
        public string PIN { get; set; } = "";
        public string TANVerf { get; set; } = "";
        public string TANVerfErl { get; set; } = "";
        public string TANMedBez { get; set; } = "";
        /// <summary>Sicherheitsverfahren des Zugangs (BankDaten.Sicherheitsmodus): HBCI/FinTS, EBICS, PayPal, Screen scraping.</summary>
        public HbSecModus Modus { get; set; }
        /// <summary>Anzahl der Aufträge aller Konten.</summary>
        public int AnzAuftr { get; set; }
        /// <summary>Wahr, solange nur Abrufe (Saldo, Umsätze) anstehen, keine Zahlungen.</summary>
        public bool NurAbruf { get; set; } = true;
        public List<KontoDaten> Konten { get; } = new List<KontoDaten>();

        /// <summary>
        /// Nimmt das Konto mit seinen anzAuftr Aufträgen auf, von denen anzAbruf Abrufe sind.
        /// </summary>
        public void AddKonto(KontoDaten konto, int anzAuftr, int anzAbruf)
        {
            Konten.Add(konto);
            AnzAuftr += anzAuftr;
            if (anzAuftr > anzAbruf) NurAbruf = false;
        }

        /// <summary>
        /// Die Kontonummern für das Protokoll, durch Komma getrennt.
        /// </summary>
        public string KontoListe
        {
            get { return string.Join(", ", Konten.Select(k => k.KontoNummer)); }
        }
    }

    /// <summary>
    /// Die Banken eines Sendevorgangs; Active ist die Nummer der gerade gesendeten (für den
    /// Gesamtfortschritt).
    /// </summary>
    public class colBanken
    {
        public List<clsBank> Items { get; } = new List<clsBank>();

        public int Active { get; set; }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Hängt eine neue, leere Bank an.
        /// </summary>
        public clsBank Add()
        {
            clsBank bank = new clsBank();
            Items.Add(bank);
            return bank;
        }

        /// <summary>
        /// Die Bank mit der ID, sonst null.
        /// </summary>
        public clsBank ItemByid(int BankID)
        {
            return Items.Find(b => b.BankID == BankID);
        }
    }
}
