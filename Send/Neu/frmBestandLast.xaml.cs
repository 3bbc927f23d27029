/*
 * Shows the answer segments of the second order in a direct-debit dialog as grid rows and lets the
 * user create an objection order for one of them. On load, zeigeDaten fills the grid, one row per
 * segment, and stores each row's segment index as its row data. A grid click enables the objection
 * button only for rows whose objection column reads "nein". Confirming the button passes the
 * selected row's index to MakeHKDSW, which copies that segment's fields into a new row of the
 * Aufträge table. Result becomes true only when that row was written.
 */
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send.Neu
{
    // Send.Elements (die Namen des alten Kerns) verdeckte sonst die Elemente des FinTS-Kerns.
    using Elements = Mibelix.Syleno.Hbci.Elements;

    /// <summary>
    /// Interaktionslogik für frmBestandLast.xaml
    /// </summary>
    public partial class frmBestandLast : Window
    {
        /// <summary>
        /// Text written into the objection column when the segment's EC value is not "J";
        /// grdDaten_GridClicked compares the cell against this same constant, so both places stay
        /// in step.
        /// </summary>
        private const string TXT_NEIN = "nein";
        /// <summary>
        /// Column indices shared by zeigeDaten, which writes the cells, and grdDaten_GridClicked,
        /// which reads the objection column back.
        /// </summary>
        private const int COL_DAT = 0;
        private const int COL_NAM = 1;
        private const int COL_VWZ = 2;
        private const int COL_BET = 3;
        private const int COL_WID = 4;
        private MibelixDialogLastWiderspruch mDialog;
        /// <summary>
        /// Set to true only after MakeHKDSW wrote an order row; stays false on cancel or failure,
        /// so a caller can read it after the window closes.
        /// </summary>
        public bool Result = false;
        private bool mNurBestand = false;
        /// <summary>
        /// With nurBestand true the objection text block is collapsed when the window loads.
        /// </summary>
        public frmBestandLast(MibelixDialogLastWiderspruch dlg, bool nurBestand)
        {
            InitializeComponent();
            mDialog = dlg;
            mNurBestand = nurBestand;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mNurBestand)
            {
                tbWiderspruch.Visibility = Visibility.Collapsed;
            }
            zeigeDaten();
            // Disabled after the grid is filled, so an objection always needs a row click first.
            cmdWider.IsEnabled = false;
        }
        private void cmdWider_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie der markierten Lastschrift widersprechen?", "Lastschrift widersprechen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The row data is the segment index stored by zeigeDaten, so MakeHKDSW reads the
                // same segment that filled the clicked row.
                Result = MakeHKDSW(grdDaten.GetRowData(grdDaten.Row));
                if (Result)
                {
                    MessageBox.Show("Ein Auftrag, um diese Lastschrift zu widersprechen, wurde bei den offenen Aufträgen erzeugt. Sie können diesen Auftrag versenden.", "Lastschrift wiederprechen");
                    Close();
                }
            }
        }
        private void zeigeDaten()
        {
            Log.Add("ZeigeDaten: Start");
            grdDaten.Init(MibelixDataGrid.eModus.BestandsLastabruf);
            string s = mDialog.Bpd.GetValue("HIDSBS", Elements.UmsZeitraum, SubElements.UmsZeitraumSt);
            Log.Add("ZeigeDaten: Zeitraum = " + s);
            // A period of 0 hides the text; for example "90" shows "Speicherzeitraum beim
            // Institut: 90 Tage".
            if (MibelixProcs.StringToInt(s) == 0)
            {
                tbZeitraum.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbZeitraum.Text = "Speicherzeitraum beim Institut: " + s + " Tage";
            }

            // Index 1 is the second entry of Auftraege; its answer segments become the grid rows,
            // one segment per row.
            var auftrag = mDialog.Auftraege[1];
            var ums = auftrag.AntwortSegmente;
            Log.Add("ZeigeDaten: Count = " + ums.Count.ToString());
            grdDaten.Rows = ums.Count;
            if (ums.Count > 0)
            {
                for (int i = 0; i < ums.Count; i++)
                {
                    MibelixSegment seg = ums[i];

                    string datum = seg.GetValue(Elements.BuchDat, SubElements.BuchDatSt);
                    grdDaten.SetText(i, COL_DAT, datum);
                    var name = seg.GetValue(Elements.RgltName);
                    grdDaten.SetText(i, COL_NAM, seg.GetValue(Elements.RgltName));
                    grdDaten.SetText(i, COL_VWZ, seg.GetValue(Elements.Zweck));
                    grdDaten.SetText(i, COL_BET, seg.GetValue(Elements.Betrag, SubElements.BetragWert));
                    // Only the exact value "J" shows "ja"; any other value, empty included, shows
                    // "nein" and makes the row eligible for an objection.
                    if (seg.GetValue(Elements.EC) == "J")
                        grdDaten.SetText(i, COL_WID, "ja");
                    else
                        grdDaten.SetText(i, COL_WID, TXT_NEIN);
                    // Row data is the segment index i, which cmdWider_Click later hands to
                    // MakeHKDSW.
                    grdDaten.SetRowData(i, i);
                    Log.Add("ZeigeDaten: Datum = " + datum + " Name = " + name + " Betrag = " + seg.GetValue(Elements.Betrag, SubElements.BetragWert));
                }
            }
            Log.Add("ZeigeDaten: SetItemSource");
            grdDaten.SetItemSource(false);
        }

        private bool MakeHKDSW(int Nr)
        {
            Log.Add("MakeHKDSW: Start");
            RecordSet rsAuft = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Global.Db);
            // Nothing is stored unless State() returns 1; in every other case the method returns
            // false and Result stays false.
            if (rsAuft.State() == 1)
            {
                // Nr indexes the same answer-segment list that zeigeDaten displayed.
                var ums = mDialog.Auftraege[1].AntwortSegmente[Nr];
                Log.Add("MakeHKDSW: AddNew");
                rsAuft.AddNew();
                // The new ID is one above the value FindLastID returns, for example 41 gives 42.
                rsAuft.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                rsAuft.SetValue("Kennung", "HKDSW");
                rsAuft.SetLong("Status", (int)MibelixHbciAuftrag.eStatus.Sign);
                rsAuft.SetLong("KontoID", Global.Konten.AktivKontoID);
                // The booking date, its time unit, amount, currency, counter account, name, texts
                // and references are copied from the segment; only the amount goes through
                // FormatBetrag.
                rsAuft.SetValue("AusfDatum", ums.GetValue(Elements.BuchDat, SubElements.BuchDatSt));
                rsAuft.SetValue("ZeitEinheit", ums.GetValue(Elements.BuchDat, SubElements.ZielZeitEinheit)); ;
                rsAuft.SetValue("Betrag", MibelixProcs.FormatBetrag(ums.GetValue(Elements.Betrag, SubElements.BetragWert)));
                rsAuft.SetValue("Währung", ums.GetValue(Elements.Betrag, SubElements.BetragWhg));
                rsAuft.SetValue("EmpfKonto", ums.GetValue(Elements.Gegenkonto, SubElements.GegenktoKto));
                rsAuft.SetValue("EmpfBLZ", ums.GetValue(Elements.Gegenkonto, SubElements.GegenktoBlz));
                rsAuft.SetValue("Name", ums.GetValue(Elements.RgltName));
                rsAuft.SetValue("Memo", ums.GetValue(Elements.Buchungstext));
                rsAuft.SetValue("EndToEndId", ums.GetValue(Elements.SEPAREF));
                rsAuft.SetValue("MandatsRef", ums.GetValue(Elements.MANDREF));
                rsAuft.SetValue("GläubigerID", ums.GetValue(Elements.GLAEUBREF));
                rsAuft.SetValue("VWZ", ums.GetValue(Elements.Zweck));
                rsAuft.SetValue("AuftragsID", ums.GetValue(Elements.AutraegeId));
                // Datum and Zeit record when this order row was created, unlike AusfDatum, which
                // holds the booking date.
                rsAuft.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuft.SetValue("Zeit", MibelixProcs.NowHbci());

                rsAuft.Update();
                rsAuft.Close();
                rsAuft = null;
                return true;
            }
            return false;

        }
        private void grdDaten_GridClicked(int Row, int ID)
        {
            if (grdDaten.GetText(Row, COL_WID) == TXT_NEIN)
                cmdWider.IsEnabled = true;
            else
                cmdWider.IsEnabled = false;
        }
    }
}
