using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Option;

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
            int kontoID = User.AlleKonten || User.AktivKonto == null ? 0 : User.AktivKontoId;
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
            grdUms.ReloadColumns = true;
            Aktualisiere();
        }

        public override bool PageClosing()
        {
            grdUms.FinishEditing();
            return true;
        }

        private void bereich_BereichChanged(object sender, EventArgs e)
        {
            Aktualisiere();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            string text = "";
            if (grdUms.Filter(ref text)) grdUms.Refresh();
        }

        private void btnGelesen_Click(object sender, RoutedEventArgs e)
        {
            grdUms.SetRead(true);
        }

        private void grdUms_GridDblClicked(int Row, int ID)
        {
            if (clsForms.ShowUmsDetails(null, ID, Row, 1)) Aktualisiere();
            else grdUms.RefreshRow();
        }

        private void grdUms_PopupClicked(string key, List<int> IDs)
        {
            if (key == "zahlung" && IDs.Count > 0)
            {
                clsPages.Zeige(MibelixOption.mibelixPages.ZAHLUNG);
                clsPages.pgZahlung.NachUmsatz(IDs[0]);
                return;
            }
            Aktualisiere();
        }
    }
}
