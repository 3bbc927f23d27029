/*
 * Lets the user pick the file or files to import, and reads them. For payments from SEPA-XML, a
 * list box takes several files and shows the XML options; every other case uses one file name in a
 * text box. OnLoad fills the controls from Global and the remembered setting, and Plausi writes
 * them back into Global before checking that the files exist. Parse is reached through
 * Global.gfrmImport.d from the Felder page; for CSV it passes that page's column mapping to
 * clsImport.Lesen. Messages go to the log during an automatic import and to a message box
 * otherwise.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Utility;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Datei: die Datei (bei Zahlungen aus SEPA-XML eine Liste von Dateien), ihre
    /// Kodierung und die Optionen der XML-Dateien; Parse liest sie.
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {
        public Datei()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zahlungen aus SEPA-XML nehmen mehrere Dateien und haben die XML-Optionen, alle übrigen
        /// eine Datei.
        /// </summary>
        public void SetInput()
        {
            // Dateien, FilesExist and Plausi later read the mode back from lstBox.Visibility, so
            // this must run first; OnLoad calls it.
            bool bXml = Global.gImport == Global.eImport.Zahlung && Global.gFormat == Global.eFormat.XML;
            lstBox.Visibility = bXml ? Visibility.Visible : Visibility.Collapsed;
            spDatei.Visibility = bXml ? Visibility.Collapsed : Visibility.Visible;
            spXML.Visibility = bXml ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Die gewählten Dateien.
        /// </summary>
        public List<string> Dateien()
        {
            List<string> l = new List<string>();
            // The list's visibility picks the source: in XML mode every listed file, otherwise
            // only Global.gDateiname. That name is set from txtDatei by Plausi, so the text box
            // counts only after Plausi; an empty name gives an empty list.
            if (lstBox.Visibility == Visibility.Visible)
            {
                foreach (object o in lstFile.Items) l.Add(o.ToString());
            }
            else if (Global.gDateiname != "")
            {
                l.Add(Global.gDateiname);
            }
            return l;
        }

        /// <summary>
        /// Ob es die Dateien gibt; eine fehlende wird gemeldet (beim automatischen Import nur
        /// protokolliert).
        /// </summary>
        public bool FilesExist()
        {
            List<string> l = Dateien();
            if (l.Count == 0)
            {
                Meldung("Bitte wählen Sie eine Datei.");
                return false;
            }
            // The check stops at the first missing file, so only that one is reported.
            foreach (string s in l)
            {
                if (!File.Exists(s))
                {
                    Meldung("Die Datei '" + s + "' gibt es nicht.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Liest die Dateien nach Art, Format und Feldzuordnung; eine fehlerhafte Datei wird
        /// gemeldet und nicht importiert.
        /// </summary>
        public bool Parse()
        {
            // Only CSV passes the profile from the Felder page; other formats pass null. On
            // failure, the text shown is whatever Global.gsInfo holds after the call.
            if (!clsImport.Lesen(Dateien(), Global.gFormat == Global.eFormat.CSV ? Global.gfrmImport.fe.Profil : null))
            {
                Meldung(Global.gsInfo);
                return false;
            }
            return true;
        }

        private static void Meldung(string sText)
        {
            // Global describes the automatic import as running without a window and without
            // messages, so the text goes to the log instead.
            if (Global.IsAutoImport)
                Log.Add("Import: " + sText);
            else
                MessageBox.Show(sText, "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public override bool OnLoad()
        {
            SetInput();
            // With no file chosen yet, the name stored under gSylenoPathFlag is used;
            // Format.SetFormat sets that flag per format.
            if (Global.gDateiname == "") Global.gDateiname = MibelixOption.GetSetting(Global.gSylenoPathFlag);
            txtDatei.Text = Global.gDateiname;
            // The list is seeded only while empty, so files added on an earlier visit stay when
            // the user returns.
            if (lstFile.Items.Count == 0 && Global.gDateiname != "" && lstBox.Visibility == Visibility.Visible) lstFile.Items.Add(Global.gDateiname);
            chkUTF8.IsChecked = Global.gbUTF8;
            chkPassThrough.IsChecked = Global.gOptions.XMLPassThrough;
            chkDelete.IsChecked = Global.gOptions.XMLDelete;
            chkCopy.IsChecked = Global.gOptions.XMLCopy;
            // The stored copy path fills the box only when it is empty, so an edit survives a
            // revisit.
            if (txtCopy.Text == "") txtCopy.Text = MibelixOption.Setting.ImXMLCopyPath;
            return true;
        }

        public override bool Plausi()
        {
            // In list mode the first listed file becomes the single remembered name; an empty list
            // gives "".
            if (lstBox.Visibility == Visibility.Visible)
                Global.gDateiname = lstFile.Items.Count > 0 ? lstFile.Items[0].ToString() : "";
            else
                Global.gDateiname = txtDatei.Text.Trim();
            // IsChecked is a bool?, so comparing with true turns null into false.
            Global.gbUTF8 = chkUTF8.IsChecked == true;
            Global.gOptions.XMLPassThrough = chkPassThrough.IsChecked == true;
            Global.gOptions.XMLDelete = chkDelete.IsChecked == true;
            Global.gOptions.XMLCopy = chkCopy.IsChecked == true;
            MibelixOption.Setting.ImXMLCopyPath = txtCopy.Text;
            // The settings are stored before the existence check, so they are kept even when the
            // page refuses to go on.
            return FilesExist();
        }

        /// <summary>
        /// Each filter is a pair of description and pattern separated by '|'. CAMT and XML share
        /// the XML filter.
        /// </summary>
        private string Filter()
        {
            switch (Global.gFormat)
            {
                case Global.eFormat.MT940: return "MT940-Dateien (*.sta;*.mt940;*.txt)|*.sta;*.mt940;*.txt|Alle Dateien (*.*)|*.*";
                case Global.eFormat.CAMT:
                case Global.eFormat.XML: return "XML-Dateien (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
                case Global.eFormat.QIF: return "QIF-Dateien (*.qif)|*.qif|Alle Dateien (*.*)|*.*";
                case Global.eFormat.OFX: return "OFX-Dateien (*.ofx)|*.ofx|Alle Dateien (*.*)|*.*";
                default: return "CSV-Dateien (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*";
            }
        }

        private void btnDatei_Click(object sender, RoutedEventArgs e)
        {
            string sDatei = txtDatei.Text;
            string[] aDateien = null;
            if (MibelixFileDialog.OpenFileDialog(txtDatei.Text, "", "", Filter(), MibelixOption.Paths.CurUser, ref sDatei, ref aDateien))
            {
                txtDatei.Text = sDatei;
                // A newly picked file clears mbAllocateFields, which lets the Felder page map the
                // columns again from this file's header.
                Import.mbAllocateFields = false;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string sDatei = "";
            string[] aDateien = new string[0];
            if (MibelixFileDialog.OpenFileDialog(Global.gDateiname, "", "", Filter(), MibelixOption.Paths.CurUser, ref sDatei, ref aDateien, true))
            {
                foreach (string s in aDateien)
                {
                    // A file that is already listed is not added a second time.
                    if (!lstFile.Items.Contains(s)) lstFile.Items.Add(s);
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstFile.SelectedItem != null) lstFile.Items.Remove(lstFile.SelectedItem);
        }
    }
}
