/*
 * Shows the TAN media reported in the HITAB answer segments of a dialog's HKTAB order, one grid
 * row per medium. Each row holds the class, a card or phone number, the status and the
 * designation. When MibelixHbciAdmin.bTABName is set, the window becomes a chooser: the chosen
 * row's designation goes to MibelixHbciAdmin.sTABName, and a single row is taken automatically on
 * load. For a generator row, Sync copies the card number to TSYCardNr and sets the admin mode to
 * TanGenSync.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Hbci;

namespace Mibelix.Syleno.Send.Neu
{
    // Send.Elements (die Namen des alten Kerns) verdeckte sonst die Elemente des FinTS-Kerns.
    using Elements = Mibelix.Syleno.Hbci.Elements;

    /// <summary>
    /// Interaction logic for frmTANMedien.xaml
    /// </summary>
    public partial class frmTANMedien : Window
    {
        /// <summary>
        /// TXT_GEN is both the display text for class G and the value grdDaten_GridClicked compares
        /// against to enable Sync.
        /// </summary>
        private const string TXT_GEN = "Generator";
        /// <summary>
        /// These column indexes are shared by the filling code, the click handler and UseTabname.
        /// </summary>
        private const int COL_KLS = 0;
        private const int COL_KNR = 1;
        private const int COL_STA = 2;
        private const int COL_BEZ = 3;

        public frmTANMedien(MibelixDialogBase dlg)
        {
            InitializeComponent();
            // The grid is filled in the constructor, so its row count is already known when
            // Window_Loaded runs.
            zeigeDaten(dlg);
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In selection mode, exactly one row is chosen and the window closes without
                // showing a choice. Any other count, including zero, hides Sync and Close, so the
                // user leaves through 'Verwenden'.
                if (MibelixHbciAdmin.bTABName)
                {
                    if (grdDaten.Rows == 1)
                    {
                        UseTabname();
                        Close();
                    }
                    else
                    {
                        cmdSync.Visibility = Visibility.Collapsed;
                        cmdClose.Visibility = Visibility.Collapsed;
                        tbInfo.Text = "Bitte wählen Sie das TAN-Medium, das Sie verwenden möchten und klicken Sie dann auf 'Verwenden'";
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "frmTANMedien_Loaded");
            }
        }

        private void cmdSync_Click(object sender, RoutedEventArgs e)
        {
            // The number comes from the selected row. In selection mode Sync is hidden, so this
            // runs only in the normal listing. An empty number shows a message and leaves the mode
            // unchanged.
            int row = grdDaten.Row;
            MibelixHbciAdmin.TSYCardNr = grdDaten.GetText(row, COL_KNR);
            if (MibelixHbciAdmin.TSYCardNr == "")
                Option.MibelixOption.MsgBox("Kartennummer fehlt");
            else
                MibelixHbciAdmin.Modus = MibelixHbciAdmin.AdminModus.TanGenSync;
        }

        private void zeigeDaten(MibelixDialogBase dlg)
        {
            int row = 0;
            // Only the order at index 1 is read. If its Kennung is not HKTAB, the Kennung is
            // logged and the grid is left uninitialised.
            if (dlg.Auftraege[1].Kennung != "HKTAB")
            {
                Log.Add("TAN-Medien: zeigeDaten: Kennung = " + dlg.Auftraege[1].Kennung);
                return;
            }

            grdDaten.Init(MibelixGridBase.eModus.ListeAuswahl);
            foreach (MibelixSegment seg in dlg.Auftraege[1].AntwortSegmente)
            {
                if (seg.Kennung == "HITAB")
                {
                    string einsatz = seg.GetValue(Elements.TANEinsatzoption);
                    Log.Add("TAN Einsatzoptionen = " + einsatz);
                    // Values 0 to 2 set the info text. Any other value leaves it unchanged, and
                    // with several HITAB segments the last one wins.
                    switch (einsatz)
                    {
                        case "0":
                            tbInfo.Text = "Sie können alle aktiven Medien parallel nutzen";
                            break;
                        case "1":
                            tbInfo.Text = "Sie können jeweils nur ein aktives Medium parallel nutzen";
                            break;
                        case "2":
                            tbInfo.Text = "Sie können eine TAN-Liste und ein Mobiltelefon oder einen TANGenerator parallel nutzen";
                            break;
                    }

                    List<MibelixElement> medien = seg.ElementeFrom(Elements.TANMedienListe);
                    foreach (MibelixElement medium in medien)
                    {
                        string klasse = medium.GetSubElementValue(SubElements.TANMediumKlasse, 0);
                        // The first medium without a class ends the listing for this segment. Any
                        // entries after it are ignored.
                        if (string.IsNullOrEmpty(klasse))
                            break;

                        // The grid grows by one row per medium. The row counter continues across
                        // HITAB segments, so later segments append rather than overwrite.
                        grdDaten.Rows = row + 1;
                        // Class letters become readable names. G and M also fill the number
                        // column, with the card number and the phone number respectively. Unknown
                        // letters are shown as received, with no number.
                        switch (klasse)
                        {
                            case "A":
                                klasse = "Alle";
                                break;
                            case "G":
                                grdDaten.SetText(row, COL_KNR, medium.GetSubElementValue(SubElements.Kartennummer, 0));
                                klasse = TXT_GEN;
                                break;
                            case "L":
                                klasse = "Liste";
                                break;
                            case "M":
                                grdDaten.SetText(row, COL_KNR, medium.GetSubElementValue(SubElements.Mobiltelefonnummer, 0));
                                klasse = "mobileTAN";
                                break;
                        }
                        grdDaten.SetText(row, COL_KLS, klasse);

                        string bez = medium.GetSubElementValue(SubElements.BezeichnungTANMedium, 0);
                        grdDaten.SetText(row, COL_BEZ, bez);

                        string status = medium.GetSubElementValue(SubElements.Status, 0);
                        // Status codes 1 to 4 become text. Any other value is shown as received.
                        switch (status)
                        {
                            case "1":
                                status = "Aktiv";
                                break;
                            case "2":
                                status = "Verfügbar";
                                break;
                            case "3":
                                status = "Aktiv Folgekarte";
                                break;
                            case "4":
                                status = "Verfügbar Folgekarte";
                                break;
                        }
                        grdDaten.SetText(row, COL_STA, status);
                        row++;
                    }
                }
                // This runs after every answer segment, HITAB or not, so the grid source is
                // refreshed and the selection reset to the first row each time.
                grdDaten.SetItemSource(false);
                grdDaten.Row = 0;
            }
        }

        private void cmdUse_Click(object sender, RoutedEventArgs e)
        {
            UseTabname();
            Close();
        }

        /// <summary>
        /// Sync is enabled only for generator rows. In selection mode, 'Verwenden' is enabled only
        /// for rows with a designation.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            if (grdDaten.GetText(Row, COL_KLS) == TXT_GEN)
                cmdSync.IsEnabled = true;
            else
                cmdSync.IsEnabled = false;

            if (MibelixHbciAdmin.bTABName)
            {
                if (grdDaten.GetText(Row, COL_BEZ) != "")
                    cmdUse.IsEnabled = true;
                else
                    cmdUse.IsEnabled = false;
            }
        }

        /// <summary>
        /// sTABName is changed only in selection mode, with rows present and a selected row at 0 or
        /// above. Otherwise it keeps its previous value.
        /// </summary>
        private void UseTabname()
        {
            if (MibelixHbciAdmin.bTABName)
            {
                if (grdDaten.Rows > 0)
                {
                    int row = grdDaten.Row;
                    if (row >= 0)
                        MibelixHbciAdmin.sTABName = grdDaten.GetText(row, COL_BEZ);
                }
            }
        }
    }
}
