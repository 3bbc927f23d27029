/*
 * Final wizard page: it shows the import result and saves the current wizard settings as a named
 * saved import. SaveImport packs Global state into 15 tab-joined fields, in the order Gesp's
 * DoImport reads them back. It then either adds a Daten row with Typ 120 or, when
 * Global.gbChangeGespImport is set, overwrites the row with ID Global.gGespImportID, and refills
 * the Gesp grid. Save runs on leaving the page and on window closing; it stores only when chkName
 * is checked, and clears edit mode afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Interaktionslogik für Info.xaml
    /// </summary>
    public partial class Info : MibelixWizardPage
    {
        public Info()
        {
            InitializeComponent();
            lblInfoBot.Text = "Sie können jetzt über:" + Environment.NewLine +
                                "'Neuer Import':     weitere Daten importieren oder " + Environment.NewLine +
                                "'Schließen':          das Import-Fenster schließen.";
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // In edit mode no import was run, so the last wizard button is renamed Speichern and
            // the info texts are hidden.
            if (Global.gbChangeGespImport)
            {
                chkName.IsChecked = true;
                Global.gfrmImport.wiz.ChangeNextName(Global.gfrmImport.wiz.Count() - 1, "Speichern");
                lblInfoTop.Visibility = Visibility.Collapsed;
                lblInfoBot.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblInfoTop.Visibility = Visibility.Visible;
                lblInfoBot.Visibility = Visibility.Visible;
                lblInfoTop.Text = Global.gsInfo;
                // After a real import, the file name is stored as the setting under
                // Global.gSylenoPathFlag.
                MibelixOption.SetSetting(Global.gSylenoPathFlag, Global.gDateiname);
            }
            // Weiter stays enabled only in edit mode, where it saves the import.
            Global.gfrmImport.wiz.EnableButton(Button.Weiter, Global.gbChangeGespImport);
            return true;
        }

        public override bool Plausi()
        {
            // The file list is cleared before saving, whether or not anything is saved.
            Global.gfrmImport.d.lstFile.Items.Clear();
            return Save();
        }

        private bool Save()
        {
            // A blank name keeps the page open by returning false and leaves edit mode and the
            // checkbox untouched. Every other path clears both.
            if (chkName.IsChecked.Value)
            {
                if (txtName.Text.Trim() == "")
                {
                    MessageBox.Show("Bitte geben Sie dem Import einen Namen!", "Import speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                else
                {
                    int iRetValue = SaveImport();
                    chkName.IsChecked = false;
                    Global.gbChangeGespImport = false;
                    // SaveImport returns 1 on success, 0 on an error or an accepted duplicate
                    // warning, and -1 on cancel, so only success returns true.
                    return iRetValue > 0 ? true : false;
                }
            }
            else
            {
                chkName.IsChecked = false;
                Global.gbChangeGespImport = false;
                return true;
            }
        }

        public int SaveImport()
        {
            // There are fifteen slots. Fields a type does not set stay null, which string.Join
            // writes as empty, so every saved row has 15 tab-separated fields; for example,
            // Umsätze ends in six empty fields after [8].
            string[] aOption = new string[15];
            // Duplicate names are checked only for new rows; when editing, the row is reused and
            // may keep its name.
            if (!Global.gbChangeGespImport)
            {
                if (Global.gfrmImport.g.Exists(txtName.Text))
                {
                    MessageBoxResult res = MessageBox.Show("Einen Import mit diesen Namen existiert bereits!", "Import speichern", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    return res == MessageBoxResult.OK ? 0 : -1;
                }
            }

            try
            {
                aOption[0] = txtName.Text;
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:
                        // The codes written to [1] are the ones GetImportType and DoImport in Gesp
                        // read back.
                        aOption[1] = "0"; // Typ (Umsatz)
                        aOption[2] = Global.gfrmImport.k.GetKontoID("", "").ToString(); // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0"; // UTF8
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        aOption[7] = Global.gbNoDelUmsTag ? "1" : "0"; // keine Umsätze aus letzten Tagen holen
                        aOption[8] = Global.gbRegelAbgleich ? "1" : "0";// Regelabgleich
                        break;
                    case Global.eImport.Empfänger:
                        aOption[1] = "1"; // Typ (Empfängerliste)
                        // Empfänger, Mandat and Kategorien store no account; DoImport passes the
                        // empty [2] to SetKonto.
                        aOption[2] = ""; // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0";
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.Mandat:
                        aOption[1] = "2"; // Typ (Mandatsreferenzen)
                        aOption[2] = ""; // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0";
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.Kategorien:
                        aOption[1] = "4"; // Typ (Kategorien)
                        aOption[2] = ""; // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0"; // UTF-8
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.OPOS:
                        aOption[1] = "5"; // Typ (OPOS)
                        aOption[2] = Global.gfrmImport.k.GetKontoID("", "").ToString(); // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0";
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.Depot:
                        aOption[1] = "8"; // Typ (Depot)
                        aOption[2] = Global.gfrmImport.k.GetKontoID("", "").ToString(); // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0";
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.DepotUms:
                        aOption[1] = "9"; // Typ (Depotumsätze)
                        aOption[2] = Global.gfrmImport.k.GetKontoID("", "").ToString(); // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0";
                        aOption[6] = Global.ProfilID.ToString(); // ImportProfil-ID
                        break;
                    case Global.eImport.Zahlung:
                        aOption[1] = "3"; // Typ (Zahlungen)
                        aOption[2] = Global.gfrmImport.k.GetKontoID("", "").ToString(); // Konto-ID
                        aOption[3] = Global.gfrmImport.f.GetFormat(); // Format
                        aOption[4] = Global.gDateiname; // Datei
                        aOption[5] = Global.gbUTF8 ? "1" : "0"; // UTF-8
                        aOption[6] = Global.ProfilID.ToString();
                        // Only Zahlungen store [7] as the AutoKonto flag, plus [8] to [14] for XML
                        // handling, copy target, Sammel, Gut and the cbTyp index.
                        aOption[7] = Global.gbAutoKonto ? "1" : "0";
                        aOption[8] = Global.gOptions.XMLPassThrough ? "1" : "0";
                        aOption[9] = Global.gOptions.XMLDelete ? "1" : "0";
                        aOption[10] = Global.gOptions.XMLCopy ? "1" : "0";
                        aOption[11] = Global.gfrmImport.d.txtCopy.Text;
                        aOption[12] = Global.gfrmImport.o.rbSammel.IsChecked.Value ? "1" : "0";
                        aOption[13] = Global.gfrmImport.o.rbGut.IsChecked.Value ? "1" : "0";
                        aOption[14] = Global.gfrmImport.o.cbTyp.SelectedIndex.ToString();
                        break;
                }
                RecordSet rec = null;
                if (!Global.gbChangeGespImport)
                {
                    // A new row gets an ID one above the current maximum (for example 42 when the
                    // highest is 41) and Typ 120, so FillGrid lists it.
                    rec = new RecordSet("select * from Daten where ID = 0", Global.gDB);
                    rec.AddNew();
                    int id = Global.gDB.GetMax("ID", "Daten") + 1;
                    rec.SetLong("ID", id);
                    rec.SetLong("Typ", 120);
                }
                else
                {
                    // Edit mode overwrites the row chosen by btnChange in Gesp.
                    rec = new RecordSet("select * from Daten where ID = " + Global.gGespImportID.ToString(), Global.gDB);
                }
                rec.SetValue("Daten", string.Join("\t", aOption));
                rec.SetValue("Datum", System.DateTime.Now.ToShortDateString());
                rec.Update();
                rec.Close();
                // The Gesp grid is reloaded so the new or changed entry shows at once.
                Global.gfrmImport.g.FillGrid();
                txtName.Text = "";
                Global.gbChangeGespImport = false;
            }
            catch (Exception e)
            {
                // SaveImport resets nothing more here, but Save still clears the checkbox and edit
                // mode after this 0.
                MessageBox.Show("Die Import konnte nicht gespeichert werden:" + Environment.NewLine + e.ToString(), "Import speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// On closing the window, a checked name is saved just as on leaving the page; the result
        /// is ignored.
        /// </summary>
        public void WindowClosing()
        {
            Save();
        }
    }
}
