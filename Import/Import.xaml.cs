using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Das Fenster des Import-Assistenten (Global.gfrmImport) mit seinen Seiten: Start (s),
    /// Konto (k), Format (f), Datei (d), Felder (fe), Vorschau (v), Optionen (o), Abschluss (i)
    /// und die gespeicherten Importe (g). Geöffnet mit der Datenbank des Benutzers:
    /// new Import(db).ShowDialog().
    /// </summary>
    public partial class Import : Window
    {
        /// <summary>
        /// Die Felder sind schon zugeordnet (ein gespeicherter Import): die Seite Felder ordnet
        /// sie nicht nach den Überschriften der Datei neu zu.
        /// </summary>
        public static bool mbAllocateFields;

        public Start s = new Start();
        public Konto k = new Konto();
        public Format f = new Format();
        public Datei d = new Datei();
        public Felder fe = new Felder();
        public Vorschau v = new Vorschau();
        public Optionen o = new Optionen();
        public Info i = new Info();
        public GespImport g = new GespImport();
        /// <summary>Die gespeicherten Importe: Name, ID.</summary>
        public Dictionary<string, int> a = new Dictionary<string, int>();

        private Global.eImport? mImport;

        public Import(Connection db)
        {
            InitializeComponent();
            Window owner = Mibelix.Syleno.Wizard.Global.Owner;
            if (owner != null && owner.IsVisible) Owner = owner;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Global.gDB = db;
            Global.gfrmImport = this;
            Global.gDateiname = "";
            Global.gbChangeGespImport = false;
            mbAllocateFields = false;
            wiz.AddPage("Art des Imports", s, "");
            g.FillGrid();
            SetImport();
            wiz.BtnCloseClicked += (sender, e) => Close();
            wiz.BtnFinishClicked += (sender, e) => NeuerImport();
        }

        /// <summary>
        /// Baut die Seiten nach der Startseite für die gewählte Art (Global.gImport) oder die
        /// gespeicherten Importe. Listen (Empfänger, Mandate, Kategorien) brauchen kein Konto, nur
        /// Umsätze und Zahlungen haben Optionen.
        /// </summary>
        public void SetImport()
        {
            wiz.RemoveAllButFirstPage();
            if (s.IsGespImport)
            {
                wiz.AddPage("Gespeicherte Importe", g, "Ausführen");
                wiz.AddPage("Abschluss", i, "Neuer Import");
                return;
            }
            Global.eImport art = Global.gImport;
            bool bListe = art == Global.eImport.Empfänger || art == Global.eImport.Mandat || art == Global.eImport.Kategorien;
            if (!bListe)
            {
                k.FillKontoGrid(art == Global.eImport.Depot || art == Global.eImport.DepotUms);
                wiz.AddPage("Konto", k, "");
            }
            // Das Format bleibt, solange die Art bleibt (ein geladener gespeicherter Import).
            if (mImport != art) f.SetFormate(art);
            mImport = art;
            wiz.AddPage("Format", f, "");
            Global.IndexDatei = wiz.Count();
            wiz.AddPage("Datei", d, "");
            wiz.AddPage("Felder", fe, "");
            bool bOptionen = art == Global.eImport.Umsätze || art == Global.eImport.Zahlung;
            wiz.AddPage("Vorschau", v, bOptionen ? "" : "Importieren");
            if (bOptionen) wiz.AddPage("Optionen", o, "Importieren");
            wiz.AddPage("Abschluss", i, "Neuer Import");
        }

        /// <summary>
        /// "Neuer Import" auf der letzten Seite: von vorn, mit der Liste der gespeicherten Importe.
        /// </summary>
        private void NeuerImport()
        {
            Global.gbChangeGespImport = false;
            Global.gsInfo = "";
            mbAllocateFields = false;
            g.FillGrid();
            wiz.ShowPage(0);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            i.WindowClosing();
        }
    }
}
