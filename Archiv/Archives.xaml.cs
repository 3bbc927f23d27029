/*
 * Lists the archive files (*.aba9) in the backup folder gsBackupPfad, newest first, each with the
 * descriptions stored inside it, and leaves the chosen archive's path in Global.gResult.
 * SetFilename fills the list and selects the top entry. Plausi stores the selected path. A
 * double-click runs the same check and then closes the wizard form. The browse button skips the
 * list: the file picked in the dialog goes straight into gResult and the form closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Utility;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Die Archive im Archivordner mit ihrer Beschreibung (Daten Typ 99, Flag 1); Öffnen gibt
    /// das gewählte als Result (gResult) zurück.
    /// </summary>
    public partial class Archives : MibelixWizardPage
    {
        /// <summary>
        /// Ein Archiv der Liste.
        /// </summary>
        public class ArchivDatei
        {
            /// <summary>
            /// Full path of the archive file, used as the result when it is chosen.
            /// </summary>
            public string Datei { get; set; }
            /// <summary>
            /// Derived from Datei on every read, so only the file name part is shown without
            /// storing it twice.
            /// </summary>
            public string Name { get { return Path.GetFileName(Datei); } }
            public string Info { get; set; }
        }

        public Archives()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Liest die Archive (*.aba9) im Archivordner gsBackupPfad, das neueste zuerst.
        /// </summary>
        public void SetFilename()
        {
            tbInfo.Text = "Archive in " + Global.gsBackupPfad + ":";
            List<ArchivDatei> lArchive = new List<ArchivDatei>();
            if (Directory.Exists(Global.gsBackupPfad))
            {
                // Sorted by last write time, descending, so the newest archive comes first. Each
                // file is opened by ArchivInfo, so listing costs one connection per archive.
                foreach (string s in Directory.GetFiles(Global.gsBackupPfad, "*.aba9").OrderByDescending(f => File.GetLastWriteTime(f)))
                {
                    lArchive.Add(new ArchivDatei { Datei = s, Info = ArchivInfo(s) });
                }
            }
            lvArchive.ItemsSource = lArchive;
            // Preselecting the newest lets Plausi succeed without a click. An empty list leaves no
            // selection, so Plausi then warns.
            if (lArchive.Count > 0) lvArchive.SelectedIndex = 0;
        }

        /// <summary>
        /// Die Beschreibungen, die NewArchive und AddToArchive ins Archiv schreiben.
        /// </summary>
        private static string ArchivInfo(string sDatei)
        {
            // A null connection means the file could not be opened as an archive, and the
            // placeholder text is shown instead.
            Connection db = clsSecure.OpenConnection(sDatei);
            if (db == null) return "(kein Archiv)";
            try
            {
                List<string> lInfo = new List<string>();
                // Rows are read in ID order and joined with "; ", so two rows "A" and "B" give "A;
                // B". No matching rows gives an empty string.
                using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = 99 AND Flag = 1 ORDER BY ID", db))
                {
                    while (!rs.EOF)
                    {
                        lInfo.Add(rs.GetValue("Daten"));
                        rs.MoveNext();
                    }
                }
                return string.Join("; ", lInfo);
            }
            catch
            {
                // A read error shows the placeholder, so one unreadable file does not stop the
                // rest of the list from loading.
                return "(kein Archiv)";
            }
            finally
            {
                // Reached only after a successful open, so the connection is closed on both the
                // normal and the error path.
                db.Close();
            }
        }

        private void btnDatei_Click(object sender, RoutedEventArgs e)
        {
            string sDatei = "";
            string[] aDateien = null;
            // On confirm, the picked path becomes the result directly, without the selection check
            // in Plausi.
            if (MibelixFileDialog.OpenFileDialog("", "", ".aba9", "Archiv (*.aba9)|*.aba9", Global.gsBackupPfad + "\\", ref sDatei, ref aDateien))
            {
                Global.gResult = sDatei;
                Global.gfrm.Close();
            }
        }

        private void lvArchive_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected, Plausi shows its warning and the form stays open.
            if (Plausi()) Global.gfrm.Close();
        }

        public override bool Plausi()
        {
            ArchivDatei a = lvArchive.SelectedItem as ArchivDatei;
            if (a == null)
            {
                MessageBox.Show("Bitte wählen Sie ein Archiv.", "Archiv öffnen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            Global.gResult = a.Datei;
            return true;
        }
    }
}
