/*
 * Shows a summary of the archiving run. The first Plausi call runs Archiv.AddToArchive or
 * Archiv.NewArchive, depending on gModus. That call returns false even on success, so the page
 * stays open with the result. After a success mFertig is set, so the next Plausi returns true and
 * the wizard can finish.
 */
using System.Windows;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Zeigt, was archiviert wird; Starten legt das Archiv an (NewArchive) oder ergänzt es
    /// (AddToArchive) und listet die Schritte. Danach schließt Fertig stellen den Assistenten.
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        /// <summary>
        /// True once the archive has been written; this decides whether Plausi runs the work or
        /// just lets the wizard close.
        /// </summary>
        private bool mFertig = false;

        public Vorschau()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            // Reset on each visit, so returning to this page allows a new run.
            mFertig = false;
            lv.Items.Clear();
            string s = Global.gModus == Global.eModus.Mod_OldArchive
                ? "Die Daten werden dem Archiv " + Global.gDateiname + " hinzugefügt."
                : "Das Archiv " + Global.gDateiname + " wird angelegt.";
            s += "\nArchiviert werden die Daten aller Konten älter als "
                + MibelixProcs.ConvDate2String(Global.gDatumBis) + ".";
            if (Global.gEntfern) s += "\nDie archivierten Daten werden aus der Datenbank entfernt.";
            if (Global.gSichern) s += "\nVorher wird eine Sicherungskopie der Datenbank angelegt.";
            tbVorschau.Text = s;
            return true;
        }

        public override bool Plausi()
        {
            if (mFertig) return true;
            // On failure mFertig stays false, so pressing the button again retries.
            bool bOk = Global.gModus == Global.eModus.Mod_OldArchive ? Archiv.AddToArchive() : Archiv.NewArchive();
            if (bOk)
            {
                mFertig = true;
                ShowProgress((Global.gModus == Global.eModus.Mod_OldArchive ? "Das Archiv wurde ergänzt: " : "Das Archiv wurde angelegt: ") + Global.gDateiname);
                // The Back button is disabled after success so earlier settings cannot be changed
                // and the run repeated.
                Global.gfrm.wiz.ChangeNextName(Global.gfrm.wiz.Count() - 1, "");
                Global.gfrm.wiz.EnableButton(Button.Zurueck, false);
            }
            return false;
        }

        /// <summary>
        /// Hängt sText an die Liste der Schritte an.
        /// </summary>
        public void ShowProgress(string sText)
        {
            lv.Items.Add(sText);
            // Keeps the newest step visible in a long list.
            lv.ScrollIntoView(sText);
        }
    }
}
