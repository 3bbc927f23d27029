/*
 * Shows one transaction and saves its category, cost center, note and read state. The caller
 * passes the ID, its position, the list length, a move callback and a refresh callback, and
 * SitzungLesen may fill Db, Kategorien and Kostenstellen. Window_Loaded fills the combos and sets
 * visibility, and Zeige loads the data for mID. Back, Next and OK each save first through
 * Speichern, which on success sets RefreshAll and calls the refresh callback; moving then asks the
 * move callback for the neighbouring ID and shows it.
 */
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Zeigt einen Umsatz (mit Offene einen offenen Umsatz) und bearbeitet Kategorie (bei einer
    /// Splitbuchung die ihrer Teile), Kostenstelle, Notiz und Lesestatus. Zurück/Weiter speichern
    /// und gehen über DelegateMove zum vorigen/nächsten Umsatz der Liste des Aufrufers. Nach
    /// einer Änderung ist RefreshAll gesetzt und DelegateRefresh gerufen. Db, Kategorien und
    /// Kostenstellen kommen aus der Sitzung (Sitzung/frmUmsDetails.Sitzung.cs) oder vom Aufrufer.
    /// </summary>
    public partial class frmUmsDetails : Window
    {
        /// <summary>
        /// Wählt den Umsatz vor (up) oder nach dem aktuellen; gibt seine ID und in pos seine Zeile.
        /// </summary>
        public delegate int DelegateMove(bool up, out int pos);

        /// <summary>
        /// Der Aufrufer lädt seine Liste neu.
        /// </summary>
        public delegate void DelegateRefresh();

        public bool RefreshAll { get; private set; }
        public bool Offene { get; set; }
        public Connection Db { get; set; }
        public MibelixKategorien Kategorien { get; set; }
        public MibelixKostenstellen Kostenstellen { get; set; }

        private readonly DelegateMove mMove;
        private readonly DelegateRefresh mRefresh;
        private int mID;
        private int mPos;
        private readonly int mAnzahl;
        private clsUmsDetails mDaten;

        public frmUmsDetails(DelegateMove move, int ID, int AktuellePos, int Anzahl, DelegateRefresh refresh)
        {
            InitializeComponent();
            mMove = move;
            mID = ID;
            mPos = AktuellePos;
            mAnzahl = Anzahl;
            mRefresh = refresh;
            SitzungLesen();
        }

        /// <summary>
        /// If no part of the class implements this partial method, the call is removed.
        /// </summary>
        partial void SitzungLesen();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Categories are loaded from Db only if neither the session nor the caller has set
            // them.
            if (Kategorien == null) Kategorien = new MibelixKategorien(Db);
            List<KeyValuePair<int, string>> lKat = new List<KeyValuePair<int, string>>();
            foreach (KategorieDaten k in Kategorien.Items) lKat.Add(new KeyValuePair<int, string>(k.ID, Kategorien.FullName(k.ID)));
            cboKategorie.ItemsSource = lKat;
            // The same list feeds the main combo and the category column of the split parts.
            colKategorie.ItemsSource = lKat;

            // Cost centers are offered only for booked transactions, only when a cost center list
            // is given, and only when the function is allowed.
            bool bKosten = !Offene && Kostenstellen != null && MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Kostenstellen, false);
            if (bKosten)
            {
                // The "(keine)" entry with ID 0 gives a transaction without a cost center a
                // matching selection and lets the user clear it.
                List<MibelixKostenstelle> lKosten = new List<MibelixKostenstelle> { new MibelixKostenstelle { ID = 0, Name = "(keine)" } };
                lKosten.AddRange(Kostenstellen);
                cboKostenstelle.ItemsSource = lKosten;
            }
            lblKostenstelle.Visibility = bKosten ? Visibility.Visible : Visibility.Collapsed;
            cboKostenstelle.Visibility = lblKostenstelle.Visibility;
            chkGelesen.Visibility = Offene ? Visibility.Collapsed : Visibility.Visible;
            spNavigation.Visibility = mMove == null ? Visibility.Collapsed : Visibility.Visible;
            if (Offene) Title = "Offener Umsatz";
            Zeige();
        }

        private void Zeige()
        {
            mDaten = clsUmsDetails.Lade(Db, mID, Offene);
            if (mDaten == null)
            {
                MibelixOption.MsgBox("Der Umsatz wurde nicht gefunden.", Title);
                Close();
                return;
            }
            tbDatum.Text = MibelixProcs.ConvHbci2DateString(mDaten.Buchungsdatum);
            tbWert.Text = MibelixProcs.ConvHbci2DateString(mDaten.Wertstellungsdatum);
            tbName.Text = mDaten.Name;
            tbKonto.Text = (mDaten.Kontonummer + "  " + mDaten.BLZ_Konto).Trim();
            tbBetrag.Text = (MibelixProcs.FormatBetragOut(mDaten.Betrag) + " " + mDaten.Währung).Trim();
            tbBuchungstext.Text = mDaten.Buchungstext;
            tbVwz.Text = mDaten.Vwz;
            cboKategorie.SelectedValue = mDaten.Kategorie;
            // A split transaction's category is set per part in dgTeile, so the main combo is
            // locked.
            cboKategorie.IsEnabled = !mDaten.IsSplit;
            dgTeile.ItemsSource = mDaten.Teile;
            dgTeile.Visibility = mDaten.IsSplit ? Visibility.Visible : Visibility.Collapsed;
            cboKostenstelle.SelectedValue = mDaten.Kostenstelle;
            txtNotiz.Text = mDaten.Notiz;
            chkGelesen.IsChecked = mDaten.Gelesen;
            // mPos is zero-based: position 0 of 5 shows "Umsatz 1 von 5" with Back disabled, and
            // position 4 disables Next.
            tbPos.Text = "Umsatz " + (mPos + 1).ToString() + " von " + mAnzahl.ToString();
            btnZurueck.IsEnabled = mPos > 0;
            btnWeiter.IsEnabled = mPos < mAnzahl - 1;
        }

        private void Speichern()
        {
            // The first call commits the cell and the second commits the row, so an edit in the
            // split parts is kept.
            dgTeile.CommitEdit();
            dgTeile.CommitEdit();
            // Only an int is taken, so with no selection the stored category or cost center stays
            // as it was.
            if (cboKategorie.SelectedValue is int iKat) mDaten.Kategorie = iKat;
            if (cboKostenstelle.SelectedValue is int iKosten) mDaten.Kostenstelle = iKosten;
            mDaten.Notiz = txtNotiz.Text;
            mDaten.Gelesen = chkGelesen.IsChecked == true;
            // A failed save leaves RefreshAll unchanged and does not call the caller's refresh.
            if (!mDaten.Speichern(Db)) return;
            RefreshAll = true;
            mRefresh?.Invoke();
        }

        private void Bewege(bool up)
        {
            Speichern();
            // The move callback picks the neighbour in the caller's list; an ID of 0 or less keeps
            // the current transaction and position.
            int iID = mMove(up, out int pos);
            if (iID <= 0) return;
            mID = iID;
            mPos = pos;
            Zeige();
        }

        private void btnZurueck_Click(object sender, RoutedEventArgs e)
        {
            Bewege(true);
        }

        private void btnWeiter_Click(object sender, RoutedEventArgs e)
        {
            Bewege(false);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Speichern();
            Close();
        }
    }
}
