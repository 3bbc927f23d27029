/*
 * Edits one currency's rate in euros. The constructor shows the rate the option serializer
 * reports. OK validates the entry, updates or adds that currency in the all-user conversion list,
 * and writes the options.
 */
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Der Kurs einer Fremdwährung in Euro (1 Einheit = x EUR), gespeichert in den gemeinsamen
    /// Optionen (UmrechnungKurse), mit denen die Kontenübersicht Salden umrechnet.
    /// </summary>
    public partial class frmUmrechnung : Window
    {
        private readonly string mWaehrung;

        public frmUmrechnung(string sWaehrung)
        {
            InitializeComponent();
            Owner = Global.Owner;
            mWaehrung = sWaehrung;
            lblKurs.Text = "1 " + sWaehrung + " =";
            double d = MibelixOption.Serializer.Kurs(sWaehrung);
            // A zero rate shows an empty box. Otherwise the rate shows with up to six decimals and
            // a German comma, e.g. 1.0825 becomes "1,0825".
            txtKurs.Text = d == 0 ? "" : d.ToString("0.######", System.Globalization.CultureInfo.GetCultureInfo("de-DE"));
            Loaded += (s, e) => txtKurs.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            double d = MibelixProcs.BetragWert(txtKurs.Text);
            // Zero and negative rates are refused, and the dialog stays open.
            if (d <= 0)
            {
                MessageBox.Show(this, "Bitte geben Sie einen Kurs größer 0 ein.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Find takes the first entry with exactly this currency string. If there is none, a
            // new entry is appended before the rate is set.
            MibelixUmKurs kurs = MibelixOption.SettAllUser.UmrechnungKurse.Kurs.Find(k => k.Währung == mWaehrung);
            if (kurs == null)
            {
                kurs = new MibelixUmKurs { Währung = mWaehrung };
                MibelixOption.SettAllUser.UmrechnungKurse.Kurs.Add(kurs);
            }
            kurs.Kurs = d;
            MibelixOption.Serializer.Write();
            DialogResult = true;
        }
    }
}
