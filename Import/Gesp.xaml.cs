/*
 * Lists saved import definitions and replays or edits them through the import wizard. These are
 * rows of table Daten with Typ 120, whose Daten column holds tab-separated fields: name, type
 * code, account, format, file, UTF-8 flag, profile, then type-specific options. FillGrid loads the
 * rows into the grid and into the import form's name-to-ID list a. DoImport(id) turns one row back
 * into Global settings and wizard page state, then either parses the file and writes the preview
 * and options, or, when Global.gbChangeGespImport is set, only shows the options. btnChange sets
 * that flag and Global.gGespImportID before calling DoImport, so the Info page later updates the
 * same row instead of adding a new one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;
using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Interaktionslogik für Gesp.xaml
    /// </summary>
    public partial class GespImport : MibelixWizardPage
    {
        /// <summary>
        /// Format field [3] of the import last restored by DoImport. DoImport empties it first each
        /// time, so btnChange only reapplies a format that was just loaded.
        /// </summary>
        private string mFormat = "";

        public GespImport()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // Leaves edit mode on every visit to this page, so a later DoImport runs the real
            // import unless btnChange sets the flag again.
            Global.gbChangeGespImport = false;

            return true;
        }

        public override bool Plausi()
        {
            // With no saved imports the page passes and the wizard goes on. Otherwise, moving on
            // runs the selected saved import, and its result decides whether the wizard may
            // advance.
            if (grdImport.Items.Count < 1)
                return true;

            return DoImport();
        }

        public bool Exists(string sName)
        {
            // Exact, case-sensitive comparison on the stored name. The Info page uses it to refuse
            // a duplicate name before adding a new row.
            foreach (Imports obj in grdImport.Items)
            {
                if (obj.Name == sName)
                    return true;
            }
            return false;
        }

        public void FillGrid()
        {
            try
            {
                // The grid and the form's list a are both cleared first, so a refill after a save
                // or delete holds no stale entries.
                grdImport.Items.Clear();
                Global.gfrmImport.a.Clear();
                // Typ 120 marks saved import definitions; Info.SaveImport writes new rows with
                // this same value.
                RecordSet rec = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 120.ToString(), Global.gDB);
                string[] aTxt;
                int iTyp = 0;
                int k = 0;
                rec.MoveFirst();
                while (!rec.EOF)
                {
                    Imports obj = new Imports();
                    // Field order is [0] name, [1] type code, [3] format and [4] file. Shorter
                    // rows fall back to empty text, or to unbekannt for the type.
                    aTxt = rec.GetValue("Daten").Split('\t');
                    iTyp = rec.GetLong("Typ");
                    obj.ID = rec.GetLong("ID");
                    obj.Name = aTxt.Length > 0 ? aTxt[0] : "";
                    short iType = 0;
                    if (aTxt.Length > 1)
                    {
                        // A numeric code outside GetImportType's cases, such as 6, shows an empty
                        // type. A non-numeric or missing code shows unbekannt.
                        if (short.TryParse(aTxt[1], out iType))
                            obj.Type = GetImportType(System.Convert.ToInt16(aTxt[1]));
                        else
                            obj.Type = "unbekannt";
                    }
                    else
                        obj.Type = "unbekannt";
                    obj.Format = aTxt.Length > 3 ? GetImportFormat(aTxt[3]) : "";
                    obj.File = aTxt.Length > 4 ? aTxt[4] : "";
                    Global.gfrmImport.a.Add(obj.Name, obj.ID);
                    grdImport.Items.Add(obj);
                    rec.MoveNext();
                    k++;
                }
                // k counts the loaded rows. With at least one row the first one is selected, so
                // the buttons, which index grdImport.SelectedIndex, have a row to work on.
                if (k > 0)
                {
                    Global.gfrmImport.s.EnableGespImport(true);
                    grdImport.SelectedIndex = 0;
                    btnChange.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                    btnDo.IsEnabled = true;
                }
                else
                {
                    Global.gfrmImport.s.EnableGespImport(false);
                    btnChange.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                    btnDo.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                // Any error while reading is only reported; the grid keeps whatever rows were
                // added before it.
                MessageBox.Show("Ein Fehlert ist aufgetreten:\r\n" + e.ToString(), "Export: FillGrid", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public int Count()
        {
            return grdImport.Items.Count;
        }

        /// <summary>
        /// Maps the stored type code to a display name. Codes 6 and 7, and any value outside 0 to
        /// 9, give an empty string.
        /// </summary>
        private string GetImportType(int type)
        {
            string s = "";
            switch (type)
            {
                case 0:
                    s = "Umsätze";
                    break;
                case 1:
                    s = "Empfänger";
                    break;
                case 2:
                    s = "Mandatsreferenz";
                    break;
                case 3:
                    s = "Zahlungen";
                    break;
                case 4:
                    s = "Kategorien";
                    break;
                case 5:
                    s = "Offene Posten";
                    break;
                case 8:
                    s = "Depotbestände";
                    break;
                case 9:
                    s = "Depotumsätze";
                    break;
            }
            return s;
        }

        /// <summary>
        /// The format field is split at the null character and only its first part is read as a
        /// number; for example, a field starting with 4 gives MT940. A non-numeric first part is
        /// caught and, like an unlisted code, gives an empty string.
        /// </summary>
        private string GetImportFormat(string format)
        {
            string s = "";
            string[] aS = format.Split('\0');
            try
            {
                switch (System.Convert.ToInt16(aS[0]))
                {
                    case 1:
                        s = "CSV";
                        break;
                    case 8:
                        s = "CAMT";
                        break;
                    case 5:
                        s = "OFX";
                        break;
                    case 3:
                        s = "QIF";
                        break;
                    case 4:
                        s = "MT940";
                        break;
                    case 7:
                        s = "XML";
                        break;
                }
            }
            catch
            {
            }
            return s;
        }

        /// <summary>
        /// Runs the saved import of the row currently selected in the grid.
        /// </summary>
        private bool DoImport()
        {
            Imports obj = new Imports();
            obj = (Imports)grdImport.Items[grdImport.SelectedIndex];
            return DoImport(obj.ID);
        }

        /// <summary>
        /// Returns false when the row is missing or empty, when a profile cannot be set, or when
        /// parsing fails; otherwise true. The Global settings it sets stay in place for the wizard
        /// pages that follow.
        /// </summary>
        public bool DoImport(int id)
        {
            RecordSet rec;
            rec = new RecordSet("Select * from Daten where ID = " + id.ToString(), Global.gDB);
            rec.MoveFirst();
            if (rec.EOF)
            {
                MessageBox.Show("Konnte gespeicherte Import nicht finden!", "Export", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // The record is closed right after reading, so everything below works only on the
            // split fields.
            string sTemp = rec.GetValue("Daten");
            string[] aTemp = sTemp.Split('\t');
            rec.Close();
            if (sTemp == "")
                return false;
            mFormat = "";
            // Type codes 0 and 3 restore their own fields; the others restore the common ones
            // [1]-[6] in the default branch.
            switch (System.Convert.ToInt16(aTemp[1]))
            {
                case 0: // Umsätze
                    Global.gImport = Global.eImport.Umsätze;
                    Global.gfrmImport.k.FillKontoGrid(false);
                    // Field [7] is the "no turnovers of today" flag here, not AutoKonto as for
                    // Zahlungen; Umsätze save no AutoKonto.
                    Global.gfrmImport.k.SetKonto(aTemp[2], "");
                    Global.gfrmImport.f.SetFormat(aTemp[3]);
                    // In auto import the file name already in Global.gDateiname wins over the
                    // stored one; the text box shows whichever name is kept.
                    if (!Global.IsAutoImport)
                        Global.gDateiname = aTemp[4];
                    Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = aTemp[5] ==   "1";
                    Global.gbNoDelUmsTag = aTemp[7] == "1";
                    Global.gfrmImport.v.chkDelUmsTag.IsChecked = Global.gbNoDelUmsTag;
                    Global.gbRegelAbgleich = aTemp[8] ==  "1";
                    Global.gfrmImport.o.chkRegel.IsChecked = Global.gbRegelAbgleich;
                    Global.gbUTF8 = aTemp[5] ==   "1";
                    mFormat = aTemp[3];
                    // If the import profile cannot be set, the replay ends with false before any
                    // file is parsed.
                    if (!Global.gfrmImport.fe.SetProfile(aTemp[6]))
                        return false;
                    break;
                case 3: // Zahlungen
                    Global.gImport = Global.eImport.Zahlung;
                    Global.gfrmImport.k.FillKontoGrid(false);
                    Global.gfrmImport.k.SetKonto(aTemp[2], aTemp[7]);
                    Global.gfrmImport.f.SetFormat(aTemp[3]);
                    // Zahlungen always take the stored file name, even in auto import. SetInput
                    // prepares the file controls before the name is placed.
                    Global.gDateiname = aTemp[4];
                    Global.gfrmImport.d.SetInput();
                    if (Global.gFormat == Global.eFormat.XML)
                    {
                        // For XML with the list box visible, the file goes into lstFile as its
                        // only entry; otherwise it goes into the text box.
                        if (Global.gfrmImport.d.lstBox.Visibility == Visibility.Visible)
                        {
                            Global.gfrmImport.d.lstFile.Items.Clear();
                            Global.gfrmImport.d.lstFile.Items.Add(Global.gDateiname);
                        }
                        else
                            Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    }
                    else
                        Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = aTemp[5] ==   "1";
                    // Fields [8] to [14] follow the order in which Info.SaveImport writes them for
                    // Zahlungen; each flag is stored as 1 or 0.
                    Global.gOptions.XMLPassThrough = aTemp[8] ==   "1";
                    Global.gOptions.XMLDelete =  aTemp[9] ==   "1";
                    Global.gOptions.XMLCopy =  aTemp[10] ==   "1";
                    // Field [12] picks Sammel (1) or Einzel (0), and [13] picks Gut (1) or Las
                    // (0). Any other value leaves both buttons of the pair unchecked.
                    Global.gfrmImport.o.rbSammel.IsChecked =  aTemp[12] ==   "1";
                    Global.gfrmImport.o.rbEinzel.IsChecked =  aTemp[12] ==   "0";
                    Global.gfrmImport.o.rbGut.IsChecked =  aTemp[13] ==   "1";
                    Global.gfrmImport.o.rbLas.IsChecked =  aTemp[13] ==   "0";
                    Global.gfrmImport.d.txtCopy.Text = aTemp[11];
                    Global.gfrmImport.o.cbTyp.SelectedIndex = MibelixProcs.StringToInt(aTemp[14]);
                    mFormat = aTemp[3];
                    // The auto-import batch flag copies the Sammel choice that was just restored.
                    Global.IsAutoSammelImport = Global.gfrmImport.o.rbSammel.IsChecked.Value;
                    if (!Global.gfrmImport.fe.SetProfile(aTemp[6]))
                        return false;
                    break;
                default: // Empfänger, Mandat, Kategorien, OPOS, Depot, DepotUms
                    // The stored type code is cast straight to Global.eImport, so the code
                    // SaveImport writes for each type is taken as that enum's numeric value.
                    Global.gImport = (Global.eImport)System.Convert.ToInt16(aTemp[1]);
                    // The account grid is filled with true only for Depot and DepotUms.
                    Global.gfrmImport.k.FillKontoGrid(Global.gImport == Global.eImport.Depot || Global.gImport == Global.eImport.DepotUms);
                    Global.gfrmImport.k.SetKonto(aTemp[2], "");
                    Global.gfrmImport.f.SetFormat(aTemp[3]);
                    if (!Global.IsAutoImport)
                        Global.gDateiname = aTemp[4];
                    Global.gfrmImport.d.txtDatei.Text = Global.gDateiname;
                    Global.gbUTF8 = aTemp[5] == "1";
                    mFormat = aTemp[3];
                    if (!Global.gfrmImport.fe.SetProfile(aTemp[6]))
                        return false;
                    break;
            }
            // In edit mode nothing is parsed; only the options page is prepared.
            if (!Global.gbChangeGespImport)
            {
                // Message boxes are turned off (gbShowMBGespImport false) while the files are
                // checked and parsed, and switched back on below.
                Import.mbAllocateFields = true;
                Global.gbShowMBGespImport = false;
                Global.gfrmImport.d.FilesExist();
                if (!Global.gfrmImport.d.Parse())
                    return false;
                // Vorschau
                string sAdat = "01.01.1990";
                // Takes the execution date of the first order across the two lists
                // Global.gAuftraege[0] and [1]. The 01.01.1990 start value, or an empty date, is
                // replaced by the next order's date.
                if (Global.gAuftraege != null)
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        foreach (MibelixAuftrag obj in Global.gAuftraege[i])
                        {
                            clsVorschau objVor = new clsVorschau();
                            if (sAdat == "01.01.1990" | sAdat == "")
                                sAdat = obj.AusfDatum;
                        }
                    }
                }
                // Any date earlier than the current moment is moved to tomorrow; for example, a
                // first order dated yesterday is previewed for tomorrow.
                DateTime dtAm = sAdat != "" ? System.Convert.ToDateTime(MibelixProcs.ConvHbci2Date(sAdat)) : DateTime.Now;
                if (dtAm < System.DateTime.Now)
                    dtAm = DateTime.Now.AddDays(1);
                Global.gfrmImport.o.dtAm.SelectedDate = dtAm;
                Global.gfrmImport.v.Write();

                // Options are written only for Zahlungen without XML pass-through, and for Umsätze
                // unless the import is MT940 with automatic account assignment and the option not
                // removed. The other types write none.
                bool bWriteOptions = false;
                switch (Global.gImport)
                {
                    case Global.eImport.Empfänger:
                    case Global.eImport.Mandat:
                    case Global.eImport.Kategorien:
                    case Global.eImport.OPOS:
                    case Global.eImport.Depot:
                    case Global.eImport.DepotUms:
                        break;
                    case Global.eImport.Zahlung: // Zahlungen
                        if (Global.gOptions.XMLPassThrough)
                        {
                            // der Import wird _nicht_ in den Assistenten eingebaut
                            break;
                        }
                        else
                        {
                            bWriteOptions = true;
                            break;
                        }
                    case Global.eImport.Umsätze:
                        if (Global.gFormat == Global.eFormat.MT940 && Global.gbAutoKonto && !Global.gbOptionRemoved)
                        {
                        }
                        else
                            bWriteOptions = true;
                        break;
                }

                if (bWriteOptions)
                {
                    Global.gfrmImport.o.Write(false);
                }

                // The import info text is shown only outside auto import.
                Global.gbShowMBGespImport = true;
                if (!String.IsNullOrEmpty(Global.gsInfo) && !Global.IsAutoImport)
                    MessageBox.Show(Global.gsInfo, "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                Global.gfrmImport.o.ShowOptions();
            return true;
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode: the flag makes DoImport restore settings without parsing, and makes the
            // Info page update the row with ID gGespImportID.
            Imports obj = (Imports)grdImport.Items[grdImport.SelectedIndex];
            Global.gbChangeGespImport = true;
            Global.gGespImportID = obj.ID;
            DoImport();
            MessageBox.Show("Der gespeicherte Import '" + obj.Name + "' wurde in den Assistent geladen. Folgen Sie dem Assistenten, um die gewünschten Änderungen vorzunehmen.", "Gespeicherte Import bearbeiten", MessageBoxButton.OK, MessageBoxImage.Information);
            Global.gfrmImport.i.txtName.Text = obj.Name;
            // Selects the type radio button and sets Global.IndexDatei: 3 for Umsätze, Depot,
            // DepotUms and Zahlungen, and 2 for Empfänger, Mandat and Kategorien. OPOS changes
            // neither.
            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                    Global.gfrmImport.s.rbUms.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;
                case Global.eImport.Empfänger:
                    Global.gfrmImport.s.rbEmpf.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;
                case Global.eImport.Mandat:
                    Global.gfrmImport.s.rbMandat.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;
                case Global.eImport.Kategorien:
                    Global.gfrmImport.s.rbKat.IsChecked = true;
                    Global.IndexDatei = 2;
                    break;
                case Global.eImport.Depot:
                    Global.gfrmImport.s.rbDepot.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;
                case Global.eImport.DepotUms:
                    Global.gfrmImport.s.rbDepotUms.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;
                case Global.eImport.Zahlung:
                    Global.gfrmImport.s.rbZahlungen.IsChecked = true;
                    Global.IndexDatei = 3;
                    break;
            }
            Global.gfrmImport.SetImport();
            // The stored format is applied again after SetImport, so it is the last format set
            // before the wizard restarts. An empty mFormat is left alone.
            if (mFormat != "")
                Global.gfrmImport.f.SetFormat(mFormat);
            // With chkName checked and the name filled in, the Info page saves the edited import
            // under its old name.
            Global.gfrmImport.i.chkName.IsChecked = true;
            // Restarts the wizard at its first page.
            Global.gfrmImport.wiz.ShowPage(0);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes by ID only after confirmation. The refill disables the buttons once the last
            // saved import is gone.
            if (MessageBox.Show("Möchten Sie den markierten Import wirklich löschen?", "Import löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Imports obj = (Imports)grdImport.Items[grdImport.SelectedIndex];
                Global.gDB.Execute("DELETE FROM Daten WHERE ID=" + obj.ID.ToString());
                FillGrid();
            }
        }

        private void btnDo_Click(object sender, RoutedEventArgs e)
        {
            Imports obj = new Imports();
            obj = (Imports)grdImport.Items[grdImport.SelectedIndex];
            // gbGespImport is set only for the duration of this run.
            Global.gbGespImport = true;
            DoImport(obj.ID);
            Global.gbGespImport = false;
        }
    }
}
