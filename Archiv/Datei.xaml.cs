/*
 * Chooses the archive file and stores its path in Global.gDateiname. Behaviour depends on
 * Global.gModus: Mod_OldArchive needs an existing archive to add to, while any other mode creates
 * a new one. SetFilename sets the extension and filter globals that btnDatei_Click passes to the
 * file dialogs, so it has to run first. Plausi rejects an empty path or the database itself, then
 * either checks that the archive exists or asks before replacing one.
 */
using System.IO;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Utility;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Die Archivdatei (gDateiname): neu anzulegen oder, beim Hinzufügen, eine vorhandene.
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {
        public Datei()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Vorschlag im Archivordner (gsBackupPfad): neu &lt;Datenbank&gt;_&lt;Datum&gt;.aba9, zum
        /// Hinzufügen das zuletzt geänderte Archiv dort.
        /// </summary>
        public void SetFilename()
        {
            // btnDatei_Click reads these globals, so they must be set before the browse button is
            // used.
            Global.gDefaultExtension = ".aba9";
            Global.gFilter = "Archiv (*.aba9)|*.aba9";
            if (Global.gModus == Global.eModus.Mod_OldArchive)
            {
                tbInfo.Text = "Welchem Archiv sollen die Daten hinzugefügt werden?";
                // Proposes the most recently written archive. A missing folder or no matching file
                // gives null, and the text box is left empty.
                string sLetztes = Directory.Exists(Global.gsBackupPfad)
                    ? Directory.GetFiles(Global.gsBackupPfad, "*" + Global.gDefaultExtension).OrderByDescending(f => File.GetLastWriteTime(f)).FirstOrDefault()
                    : null;
                txtDatei.Text = sLetztes ?? "";
            }
            else
            {
                tbInfo.Text = "Wo soll das neue Archiv angelegt werden?";
                // For gDBName "Konten.db" this gives "Konten_" plus TodayHbci() plus ".aba9"
                // inside the backup folder.
                txtDatei.Text = Path.Combine(Global.gsBackupPfad, Path.GetFileNameWithoutExtension(Global.gDBName) + "_" + MibelixProcs.TodayHbci() + Global.gDefaultExtension);
            }
        }

        private void btnDatei_Click(object sender, RoutedEventArgs e)
        {
            string sDatei = txtDatei.Text;
            string[] aDateien = null;
            // Adding uses an open dialog because the file must exist; a new archive uses a save
            // dialog. The current text is the starting name, and sDatei is updated by ref.
            bool bOk = Global.gModus == Global.eModus.Mod_OldArchive
                ? MibelixFileDialog.OpenFileDialog(sDatei, "", Global.gDefaultExtension, Global.gFilter, Global.gsBackupPfad, ref sDatei, ref aDateien)
                : MibelixFileDialog.SaveFileDialog(sDatei, "", Global.gDefaultExtension, Global.gFilter, Global.gsBackupPfad, ref sDatei);
            // A cancelled dialog leaves the text box unchanged.
            if (bOk) txtDatei.Text = sDatei;
        }

        public override bool Plausi()
        {
            string sDatei = txtDatei.Text.Trim();
            // Full paths are compared, so a relative path or different spelling that points at the
            // database is still refused.
            if (sDatei == "" || Path.GetFullPath(sDatei) == Path.GetFullPath(Global.gDBName))
            {
                MessageBox.Show("Bitte geben Sie eine Archivdatei an (nicht die Datenbank selbst).", "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (Global.gModus == Global.eModus.Mod_OldArchive)
            {
                if (!File.Exists(sDatei))
                {
                    MessageBox.Show("Das Archiv " + sDatei + " gibt es nicht.", "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            else
            {
                // Answering anything but Yes keeps the user on this page. The existing file is not
                // touched here.
                if (File.Exists(sDatei) && MessageBox.Show("Das Archiv " + sDatei + " gibt es schon. Soll es ersetzt werden?", "Daten archivieren",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
                // Creates the target folder and any missing parent folders; an existing folder is
                // left as is.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sDatei)));
            }
            // Set only after every check passed, so a rejected entry never reaches gDateiname.
            Global.gDateiname = sDatei;
            return true;
        }
    }
}
