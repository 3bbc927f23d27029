/*
 * Transaction list for the active account or for all accounts, within the range chosen in bereich.
 * Aktualisiere resolves the account ID (0 means all), shows the account name and balance, and lets
 * grdUms fill itself. Range, account and layout changes all lead back to Aktualisiere.
 * Context-menu keys from the grid are dispatched in grdUms_PopupClicked, which either leaves the
 * page or changes data and then reloads; changes set User.DataChanged so the data is saved on
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Utility;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// Die Umsätze des aktiven Kontos (oder aller Konten) im gewählten Zeitraum.
    /// </summary>
    public partial class pageUmsaetze : MibelixPageBase
    {
        public pageUmsaetze()
        {
            InitializeComponent();
            Page = MibelixOption.mibelixPages.pgUmsaetze;
        }

        public override void Aktualisiere()
        {
            if (User.Db == null) return;
            // 0 stands for all accounts and is also used when no account is active.
            int kontoID = User.AlleKonten || User.AktivKonto == null ? 0 : User.AktivKontoId;
            // When kontoID is not 0, the condition above guarantees that AktivKonto is not null.
            tbKonto.Text = kontoID == 0 ? "Alle Konten" : User.AktivKonto.ToString() + "   " + User.SaldoString;
            grdUms.Kontoliste = User.Konten.Items.ToList();
            grdUms.Fill(kontoID, bereich, User.Db, false, User.Kategorien);
        }

        public override void KontoChanged()
        {
            Aktualisiere();
        }

        public override void RefreshLayout()
        {
            // The flag is set before Aktualisiere so that the following Fill sees it.
            grdUms.ReloadColumns = true;
            Aktualisiere();
        }

        /// <summary>
        /// Druckt die Umsätze der Liste mit den im Druckdialog gewählten Spalten.
        /// </summary>
        public override void Drucken()
        {
            bool bHoch = true;
            // The printout uses the same range as the list on screen.
            if (grdUms.ZeigeDruckOptions(ref bHoch))
                grdUms.Druck(new DruckOptionen { Hochformat = bHoch, Zeitraum = bereich }, new[] { "Umsätze: " + tbKonto.Text }, null, clsDruck.GetFooter(), null);
        }

        public override bool PageClosing()
        {
            // A pending cell edit is finished before leaving; this page never blocks navigation.
            grdUms.FinishEditing();
            return true;
        }

        private void bereich_BereichChanged(object sender, EventArgs e)
        {
            Aktualisiere();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The filter text starts empty, and the grid refreshes only when Filter returns true.
            string text = "";
            if (grdUms.Filter(ref text)) grdUms.Refresh();
        }

        private void btnGelesen_Click(object sender, RoutedEventArgs e)
        {
            grdUms.SetRead(true);
        }

        private void grdUms_GridDblClicked(int Row, int ID)
        {
            // When the details dialog returns true, the change flag is set and the whole list
            // reloads; otherwise only the row is redrawn.
            if (clsForms.ShowUmsDetails(null, ID, Row, 1))
            {
                User.DataChanged = true;
                Aktualisiere();
            }
            else grdUms.RefreshRow();
        }

        /// <summary>
        /// Die Liste hat Umsätze in der Datenbank geändert: beim Beenden wird gesichert.
        /// </summary>
        private void grdUms_DatenGeaendert()
        {
            User.DataChanged = true;
        }

        /// <summary>
        /// Die Punkte des Kontextmenüs, die die Umsatzliste an die Seite weitergibt.
        /// </summary>
        private void grdUms_PopupClicked(string key, List<int> IDs)
        {
            // Actions on a single item use the first selected ID; an empty selection gives 0.
            int umsID = IDs.Count > 0 ? IDs[0] : 0;
            // Cases that end with return skip the reload at the end; cases that end with break
            // reload the list.
            switch (key)
            {
                case "zahlung":
                    if (umsID == 0) break;
                    clsPages.Zeige(MibelixOption.mibelixPages.ZAHLUNG);
                    clsPages.pgZahlung.NachUmsatz(umsID);
                    return;
                case "Details":
                    if (umsID != 0) grdUms_GridDblClicked(0, umsID);
                    return;
                case "Drucken":
                    Drucken();
                    return;
                case "hkdsw":
                case "hklsw":
                    // The account is looked up from the transaction row rather than the active
                    // account, so this also works in the all-accounts view.
                    clsSend.Admin("LastWiderspruch", User.Konten.ItemByID(KontoDesUmsatzes(umsID)));
                    break;
                case "Holen":
                    // Fetches all accounts or only the active one, matching the current view.
                    clsSend.Abruf(User.AlleKonten ? "ReadAll" : "ReadKonto", User.AktivKontoId);
                    break;
                case "farben":
                    clsForms.ShowFarbenWindow();
                    break;
                case "Kategorien":
                    clsForms.ShowKatWindow();
                    break;
                case "kostenstelle":
                    clsForms.ShowKostenWindow();
                    break;
                case "Empf":
                    // Runs for every selected transaction, not only the first.
                    foreach (int id in IDs) clsZahlung.EmpfaengerAusUmsatz(User.Db, id);
                    User.DataChanged = true;
                    return;
                case "dateizu":
                    DateiZuordnen(umsID);
                    break;
                case "showumb":
                    ZeigeGegenbuchung(umsID);
                    return;
                default:
                    if (key.StartsWith("umb:"))
                    {
                        // The key has the form "umb:<n>". For example, "umb:12" passes 12 to
                        // Gegenbuchung for each selected ID.
                        foreach (int id in IDs) clsZahlung.Gegenbuchung(User.Db, id, MibelixProcs.StringToInt(key.Substring(4)));
                        User.DataChanged = true;
                    }
                    break;
            }
            Aktualisiere();
        }

        private static int KontoDesUmsatzes(int umsID)
        {
            using (RecordSet rs = new RecordSet("SELECT KontoID FROM Umsätze WHERE ID = @p0", User.Db, umsID))
            {
                // Returns 0 when no transaction has this ID.
                return rs.EOF ? 0 : rs.GetLong("KontoID");
            }
        }

        /// <summary>
        /// Ordnet dem Umsatz eine Datei zu (Umsätze.Datei), die die Liste dann öffnet.
        /// </summary>
        private void DateiZuordnen(int umsID)
        {
            string datei = "";
            string[] dateien = null;
            // Nothing is written if the ID is 0 or the dialog is cancelled. The dialog starts in
            // clsUms.UmsBelegRootPath.
            if (umsID == 0 || !MibelixFileDialog.OpenFileDialog("", "", "", "Alle Dateien (*.*)|*.*", clsUms.UmsBelegRootPath, ref datei, ref dateien)) return;
            User.Db.Execute("UPDATE Umsätze SET Datei = @p0 WHERE ID = @p1", datei, umsID);
            User.DataChanged = true;
        }

        /// <summary>
        /// Zeigt das Konto der Gegenbuchung (Umsätze.UmbID) mit der Gegenbuchung markiert.
        /// </summary>
        private void ZeigeGegenbuchung(int umsID)
        {
            int umbID;
            using (RecordSet rs = new RecordSet("SELECT UmbID FROM Umsätze WHERE ID = @p0", User.Db, umsID))
            {
                // UmbID links to the counter-booking; a missing row gives 0.
                umbID = rs.EOF ? 0 : rs.GetLong("UmbID");
            }
            int kontoID = KontoDesUmsatzes(umbID);
            // If no account is found for the counter-booking, the view stays unchanged.
            if (kontoID == 0) return;
            // The all-accounts view is switched off so the reload lists only the counter-booking's
            // account.
            User.AlleKonten = false;
            User.SetzeAktivesKonto(kontoID);
            Global.MainWin.SeiteGezeigt(Page);
            Aktualisiere();
            // The row is selected after the reload, so the counter-booking is already in the grid.
            grdUms.SelectRowWithID(umbID);
        }
    }
}
