/*
 * Edits a transaction search filter held in a MibelixUmsSuche object. Init and FillForm copy the
 * object into the controls, and the selection and date handlers write changes back only while
 * mbLoaded is true. On OK, tbUnten_Click reads every control into the object, builds the
 * SuchHeader caption and sets DialogResult. Named filter templates are stored as tab-separated
 * strings in rows of table Daten with Typ 20: selecting one in cboVorlage parses it into the
 * search, and Speichern writes the same field order back as a new or overwritten row. Template and
 * group lists come from the Db setter. Combo items carry a key in TabIndex (account ID, group
 * number, template row ID), and template items keep their data in Tag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaction logic for frmUmsFilter.xaml
    /// </summary>
    public partial class frmUmsFilter : System.Windows.Window
    {
        public frmUmsFilter()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Uses the given search as mSuche. Both fields are set before Init because Init,
        /// FillKonten and FillForm read them.
        /// </summary>
        public frmUmsFilter(List<KontoDaten> Konten, MibelixUmsSuche umsSuche)
        {
            InitializeComponent();
            mSuche = umsSuche;
            mKontoliste = Konten;
            Init();
        }

        /// <summary>
        /// Starts from a fresh search carrying only the given text and account ID. FillKonten
        /// matches that ID against each KontoID to preselect the account.
        /// </summary>
        public frmUmsFilter(string Text, List<KontoDaten> Konten, int KontoID)
        {
            InitializeComponent();
            mSuche = new MibelixUmsSuche();
            mSuche.Text = Text;
            mSuche.Konto = KontoID;
            mKontoliste = Konten;
            Init();
        }

        #region Eigenschaften & Variablen

        /// <summary>
        /// Accounts offered in cboKonto. FillKonten stores each item's KontoID as its TabIndex.
        /// </summary>
        private List<KontoDaten> mKontoliste;

        private string mSuchHeader = "";
        /// <summary>
        /// While false, the selection and date handlers return early, so filling controls from code
        /// does not write back into mSuche. Init, FillVorlage and the Db setter turn it off and on
        /// around their work.
        /// </summary>
        private bool mbLoaded = false;
        private MibelixUmsSuche mSuche;
        private Connection mDB = null;
        private string _Vorlage = "";

        /// <summary>
        /// Group filtering needs both the licensed function and the option flag. Init uses this
        /// value to enable rbKontoGruppe and cboKontoGruppe.
        /// </summary>
        private bool bGruppeAllowed = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AutosFunkERP) && MibelixOption.Flag.KontenGruppieren;
        /// <summary>
        /// Only chooses the caption of the first item in cboKontoGruppe.
        /// </summary>
        private bool bGruppe = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AutosFunkERP);
        public Connection Db
        {
            // Templates and account groups are loaded only here, so neither list is filled until a
            // connection is set. Gruppe and KontoGruppe are saved first for this reason:
            // FillVorlage sets mbLoaded back to true, so selecting the group item in
            // FillKontoGruppen runs cboKontoGruppe_SelectionChanged, which forces Gruppe to true.
            // Writing the saved values back undoes that.
            set
            {
                mDB = value;
                mbLoaded = false;
                bool b = mSuche.Gruppe;
                int i = mSuche.KontoGruppe;
                FillVorlage();
                FillKontoGruppen(i);
                mSuche.Gruppe = b;
                mSuche.KontoGruppe = i;
                mbLoaded = true;
            }
        }

        public MibelixUmsSuche UmsSuche
        {
            get { return mSuche; }
            set { mSuche = value; }
        }

        /// <summary>
        /// Caption built by GetHeader on OK from the amount, tax, marker, category and flag
        /// filters. It stays empty when none of them apply.
        /// </summary>
        public string SuchHeader
        {
            get { return mSuchHeader; }
        }

        #endregion Eigenschaften & Variablen

        #region Konstanten
        private const int DAT_TYP_UMSFILTER = 8;

        #endregion Konstanten

        #region Events

        /// <summary>
        /// Order matters here. FillContextMenu and FillKonten must run before FillForm, which looks
        /// up the marker menu items and the account combo items. mbLoaded is set only afterwards,
        /// so the selection and date handlers fired by FillForm's assignments return early.
        /// </summary>
        private void Init()
        {
            Owner = Global.Owner;
            if (!string.IsNullOrEmpty(mSuche.Bereich))
            {
                ctBereich.Bereich = mSuche.Bereich;
            }

            // The category picker gets a leading "(alle)" entry with ID KATEGORIE_ALLE ahead of
            // the global categories. grdKat_GridClicked and FillForm turn that ID back into the
            // "(alle)" label.
            KategorieDaten kat = new KategorieDaten();
            kat.Name = "(alle)";
            kat.ParentID = 0;
            kat.ID = MibelixUmsSuche.KATEGORIE_ALLE;
            kat.Aktiv = true;
            MibelixKategorien katlist = new MibelixKategorien();
            katlist.Add(kat);

            foreach (KategorieDaten item in Global.gKat.Items)
            {
                katlist.Add(item);
            }
            Global.gModus = MibelixGridBase.eModus.Umsatz;
            grdKat.Init(katlist, MibelixGridBase.eKategorieModus.Auswahl, true, false);
            // Defaults the start date to the first of the current month: on the 17th it goes back
            // 16 days.
            dtVon.SelectedDate = DateTime.Now.Date.AddDays(-(DateTime.Now.Day - 1));
            FillContextMenu();
            FillKonten();
            FillForm();
            rbKontoGruppe.IsEnabled = bGruppeAllowed;
            cboKontoGruppe.IsEnabled = bGruppeAllowed;
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.SYLENO_SCREEN);
            mbLoaded = true;
            // The handler returned early while FillForm set cboBetrag. It is called once now so
            // the amount boxes match the loaded amount mode.
            cboBetrag_SelectionChanged(null, null);
            // The keys "ok" and "cancel" are the cases handled in tbUnten_Click.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        #region Tasten

        /// <summary>
        /// Enter confirms through the same OK path as the toolbar and is marked handled, so the
        /// focused control does not also act on it. Escape closes without setting DialogResult.
        /// With Ctrl held, or on F3, every case of the switch is empty, so those keys do nothing
        /// here.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl) || e.Key == Key.F3)
            {
                switch (e.Key)
                {
                    case Key.F:
                        break;
                    case Key.F3:
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    tbUnten_Click("ok");
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                    Close();
            }
        }

        /// <summary>
        /// Tracks whether Shift is down in txtSuche; it is set in KeyDown and cleared in KeyUp.
        /// </summary>
        private bool bShift = false;
        private void txtSuche_KeyDown(object sender, KeyEventArgs e)
        {
            // The Oem2 key is swallowed only while Shift is held.
            if (e.Key == Key.Oem2 && bShift)
                e.Handled = true;

            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = true;
            }
        }
        private void txtSuche_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = false;
            }
        }
        #endregion Tasten

        #region Kons
        /// <summary>
        /// Indices 0 to 2 hide both amount boxes; GetHeader labels 1 and 2 as expenses and income.
        /// Index 3 shows both boxes with the second at a left margin of 320. Index 4 shows only the
        /// first box. Index 5 shows only the second box, moved to a margin of 230.
        /// </summary>
        private void cboBetrag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            switch (cboBetrag.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                    txtBetrag1.Visibility = Visibility.Hidden;
                    txtBetrag2.Visibility = Visibility.Hidden;
                    break;
                case 3:
                    txtBetrag2.Margin = new Thickness(320, -22, 0, 0);
                    txtBetrag1.Visibility = Visibility.Visible;
                    txtBetrag2.Visibility = Visibility.Visible;
                    break;
                case 4:
                    txtBetrag1.Visibility = Visibility.Visible;
                    txtBetrag2.Visibility = Visibility.Hidden;
                    break;
                case 5: //Max
                    txtBetrag2.Margin = new Thickness(230, -22, 0, 0);
                    txtBetrag2.Visibility = Visibility.Visible;
                    txtBetrag1.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void txtBetrag1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A true result from CheckIsNumber marks the key handled and so blocks it.
            e.Handled = CheckIsNumber(txtBetrag1.Text, e.Key, e, true);
        }

        private void txtBetrag2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = CheckIsNumber(txtBetrag2.Text, e.Key, e, true);
        }

        /// <summary>
        /// Returns true when the key should be blocked and false to let it through. A period key is
        /// handled as a comma.
        /// </summary>
        private bool CheckIsNumber(string Text, Key key, KeyEventArgs e, bool bDecimal = true)
        {
            if (key == Key.OemPeriod)
                key = Key.OemComma;
            if ((key >= Key.D0 && key <= Key.D9) || ((key >= Key.NumPad0 && key <= Key.NumPad9)))
            {
                // Counts from the end of the text, not from the caret. In "12,50" the comma sits
                // at index 2 = 5 - 3, so a further digit is refused, while "12,5" still accepts
                // one.
                int iDecimalPoint = Text.IndexOf(@",");
                if (iDecimalPoint > -1)
                {
                    if (iDecimalPoint == Text.Length - 3)
                        return true;
                }

                return false;
            }
            // Letters are always blocked.
            if ((key >= Key.A && key <= Key.Z))
            {
                return true;
            }

            if (key == Key.Tab || key == Key.Delete || key == Key.Left || key == Key.Right || key == Key.Back)
            {
                // quit the method 
                return false;
            }
            else if (key == Key.OemComma || key == Key.Decimal)
            {
                // Only one comma is allowed, and with bDecimal false a comma is always blocked.
                if (Text.Contains(",") || !bDecimal)
                    return true;
                else
                    return false;
            }
            // Any other key, such as a minus sign or a space, passes.
            return false;
        }




        /// <summary>
        /// Entry 0 is "keine": it clears the active template, replaces mSuche with a fresh search
        /// and disables the delete button. Any other entry carries its saved string in Tag.
        /// </summary>
        private void cboVorlage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!mbLoaded) return;
            if (cboVorlage.SelectedIndex < 0)
                return;
            if (cboVorlage.SelectedIndex == 0)
            {
                _Vorlage = "";
                ResetSuche();
                btnVorlage.IsEnabled = false;
            }
            else
            {
                btnVorlage.IsEnabled = true;
                ComboBoxItem Item = cboVorlage.SelectedItem as ComboBoxItem;
                _Vorlage = Item.Tag.ToString();

                // Fields are read by position, in the order Speichern writes them. Entries 19 and
                // 20 are optional, so a shorter string leaves NurLastschrift and NurNotAuswertung
                // false.
                string[] sVorlage = _Vorlage.Split('\t');

                mSuche.optBereich = MibelixProcs.StringToInt(sVorlage[0]);
                mSuche.BereichNummer = MibelixProcs.StringToInt(sVorlage[1]);
                // The range number is passed through ctBereich and the range text is read back
                // from it, so Bereich matches what the control shows.
                ctBereich.BereichNumber = mSuche.BereichNummer;
                mSuche.Bereich = ctBereich.Bereich;
                mSuche.Von = MibelixProcs.ConvHbci2Date(sVorlage[2]);
                mSuche.Bis = MibelixProcs.ConvHbci2Date(sVorlage[3]);

                mSuche.Text = sVorlage[4];
                mSuche.Text2 = sVorlage[5];
                mSuche.optText = MibelixProcs.StringToInt(sVorlage[6]);
                mSuche.Felder = MibelixProcs.StringToInt(sVorlage[7]);

                mSuche.Konto = MibelixProcs.StringToInt(sVorlage[8]);
                mSuche.KontoGruppe = MibelixProcs.StringToInt(sVorlage[9]);
                mSuche.Gruppe = sVorlage[10] == "1" ? true : false;

                mSuche.Kategorie = MibelixProcs.StringToInt(sVorlage[11]);
                mSuche.Markierung = sVorlage[12];

                mSuche.Betrag = MibelixProcs.StringToInt(sVorlage[13]);
                mSuche.Betrag1 = MibelixProcs.BetragWert(sVorlage[14]);
                mSuche.Betrag2 = MibelixProcs.BetragWert(sVorlage[15]);

                mSuche.Steuer = MibelixProcs.StringToInt(sVorlage[16]);

                mSuche.NurUngelesen = sVorlage[17] == "1" ? true : false;
                mSuche.NurDatei = sVorlage[18] == "1" ? true : false;
                mSuche.NurLastschrift = (sVorlage.Length > 19 ? sVorlage[19] == "1" ? true : false : false);
                mSuche.NurNotAuswertung = (sVorlage.Length > 20 ? sVorlage[20] == "1" ? true : false : false);
                // Pushes the loaded values into the controls. Because mbLoaded is true, the
                // handlers fired there write some of them back into mSuche.
                FillForm();
            }
        }

        private void btnVorlage_Click(object sender, RoutedEventArgs e)
        {
            // The template's row ID sits in TabIndex, set by FillVorlage.
            ComboBoxItem Item = cboVorlage.SelectedItem as ComboBoxItem;
            if (MessageBox.Show("Möchten Sie die Filter-Vorlage '" + Item.Content + "' wirklich löschen?", "Filter-Vorlage löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                mDB.Execute("Delete from Daten where ID = " + Item.TabIndex.ToString());
                // Reloading selects "keine" while mbLoaded is false, so the current filter values
                // stay in place instead of being reset.
                FillVorlage();
            }
        }

        #endregion Kons

        #region Bereich
        /// <summary>
        /// Sets dtVon and dtBis to the first and last day of the chosen month; a day in a 30-day
        /// month gives the 1st and the 30th. The handlers of those two pickers then copy the dates
        /// into mSuche.
        /// </summary>
        private void dtMonth_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
            {
                DateTime dt = dtMonth.SelectedDate.Value;
                dtVon.SelectedDate = dt.Date.AddDays(-(dt.Day - 1));
                dtBis.SelectedDate = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));
            }
        }

        private void dtDay_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
            {
                // A single day sets both ends of the range to that date.
                mSuche.Von = dtDay.SelectedDate.Value;
                mSuche.Bis = mSuche.Von;
            }
        }

        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
                mSuche.Von = dtVon.SelectedDate.Value;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
                mSuche.Bis = dtBis.SelectedDate.Value;
        }

        /// <summary>
        /// Clicking the input of a date option checks its radio button. The Checked handlers below
        /// then store the option as optBereich 0 to 3, the codes that tbUnten_Click and FillForm
        /// switch on.
        /// </summary>
        private void ctBereich_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rbBereich.IsChecked = true;
        }

        private void dtMonth_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbMonth.IsChecked = true;
        }

        private void dtDay_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbDay.IsChecked = true;
        }

        private void dtVon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbVon.IsChecked = true;
        }

        /// <summary>
        /// Code 0 is the range control, 1 the month, 2 the single day and 3 the from-to dates.
        /// </summary>
        private void rbBereich_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 0;
        }

        private void rbMonth_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 1;
        }

        private void rbDay_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 2;
        }

        private void rbVon_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 3;
        }
        #endregion Bereich
        #region Text

        private void cboFeld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
                mSuche.Felder = cboFeld.SelectedIndex;
        }

        private void cboSuche_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            // The second search text applies only for search modes above 0; on OK a disabled box
            // stores an empty Text2.
            txtUndOder.IsEnabled = cboSuche.SelectedIndex > 0;

        }

        #endregion Text

        #region Konto

        /// <summary>
        /// Item 0 "(alle Konten)" has TabIndex 0. Each account item stores its KontoID there and
        /// shows the account name, or the number if the name is empty. The item matching
        /// mSuche.Konto is selected, or item 0 when none matches.
        /// </summary>
        private void FillKonten()
        {
            int lKontoID = mSuche.Konto;
            ComboBoxItem cbItem = new ComboBoxItem();
            cbItem.Content = "(alle Konten)";
            cbItem.TabIndex = 0;
            cboKonto.Items.Add(cbItem);

            int i = 1;
            int iIndex = 0;
            mSuche.Konto = lKontoID;
            foreach (KontoDaten item in mKontoliste)
            {
                cbItem = new ComboBoxItem();
                if (!string.IsNullOrEmpty(item.KontoName))
                    cbItem.Content = item.KontoName;
                else
                    cbItem.Content = item.KontoNummer;
                cbItem.TabIndex = item.KontoID;
                cboKonto.Items.Add(cbItem);
                if (item.KontoID == mSuche.Konto)
                    iIndex = i;
                i++;
            }

            // In Init this runs while mbLoaded is still false, so cboKonto_SelectionChanged leaves
            // mSuche alone.
            cboKonto.SelectedIndex = iIndex;
        }

        /// <summary>
        /// Items carry the group's Nr, not its row ID, in TabIndex, so KontoGruppe holds a group
        /// number. The caller's value is written into mSuche before the matching item is selected.
        /// </summary>
        private void FillKontoGruppen(int KontoGruppe)
        {
            int lKontoID = mSuche.Konto;
            ComboBoxItem cbItem = new ComboBoxItem();
            if (bGruppe)
                cbItem.Content = "(alle Gruppen)";
            else
                cbItem.Content = "(ab Business-Version)";
            cbItem.TabIndex = 0;
            cboKontoGruppe.Items.Add(cbItem);

            // Only rows whose typ equals KontoGruppen.TYP_KONTO are loaded. The recordset is
            // disposed in finally even if reading throws.
            RecordSet rstDaten = new RecordSet("Select * from Gruppen where typ = " + KontoGruppen.TYP_KONTO.ToString(), mDB);
            string Name = "";
            int iID = 0;
            int Nr = 0;
            try
            {
                rstDaten.MoveFirst();
                while (!rstDaten.EOF)
                {
                    iID = rstDaten.GetLong("ID");
                    Nr = rstDaten.GetLong("Nr");
                    Name = rstDaten.GetValue("Name");
                    cbItem = new ComboBoxItem();
                    if (!string.IsNullOrEmpty(Name))
                        cbItem.Content = Name;
                    else
                        cbItem.Content = Nr;
                    cbItem.TabIndex = Nr;
                    cboKontoGruppe.Items.Add(cbItem);
                    rstDaten.MoveNext();
                }
            }
            finally
            {
                rstDaten?.Dispose();
            }
            mSuche.KontoGruppe = KontoGruppe;
            // Selects the first item whose number equals the requested group. If none matches,
            // this loop selects nothing.
            foreach (ComboBoxItem item in cboKontoGruppe.Items)
            {
                if (item.TabIndex == mSuche.KontoGruppe)
                {
                    cboKontoGruppe.SelectedItem = item;
                    break;
                }
            }

        }

        /// <summary>
        /// Picking an account switches the search to single-account mode, and picking a group in
        /// the next handler switches it to group mode. On OK both settings are overridden by the
        /// state of rbKontoGruppe.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            if (cboKonto.SelectedIndex == 0)
            {
                mSuche.Konto = 0;
            }
            else
            {
                ComboBoxItem cbItem = cboKonto.SelectedItem as ComboBoxItem;
                mSuche.Konto = cbItem.TabIndex;
            }

            mSuche.Gruppe = false;
        }

        private void cboKontoGruppe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            ComboBoxItem cbItem = cboKontoGruppe.SelectedItem as ComboBoxItem;
            mSuche.KontoGruppe = cbItem.TabIndex;
            mSuche.Gruppe = true;
        }

        #endregion Konto

        #region Kategorie

        private void btnKat_Click(object sender, RoutedEventArgs e)
        {
            // Shows the category grid with the current category preselected; grdKat_GridClicked
            // hides it again.
            grdKat.Visibility = Visibility.Visible;
            grdKat.SelectKategorie(mSuche.Kategorie);
        }

        /// <summary>
        /// ID 0 shows "(keine)", -2 shows "(Umbuchung)" and KATEGORIE_ALLE shows "(alle)". Any
        /// other ID is named from the global list. FillForm maps IDs to the same labels, so both
        /// places must change together.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            mSuche.Kategorie = ID;
            if (ID == 0)
                txtKategorie.Text = "(keine)";
            else if (ID == -2)
                txtKategorie.Text = "(Umbuchung)";
            else if (ID == MibelixUmsSuche.KATEGORIE_ALLE)
                txtKategorie.Text = "(alle)";
            else
                txtKategorie.Text = Global.gKat.NameByID(ID);
            grdKat.Visibility = Visibility.Hidden;
        }

        #endregion Kategorie

        #region Buttons

        /// <summary>
        /// "ok" copies every control into mSuche, builds the header, sets DialogResult and saves a
        /// template if requested. "cancel" and unknown keys just close, leaving DialogResult unset.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    mSuche.Bereich = ctBereich.Bereich;
                    // The range number is kept only when the range option is chosen; every other
                    // option stores 99.
                    if (rbBereich.IsChecked.Value)
                    {
                        mSuche.BereichNummer = ctBereich.BereichNumber;
                    }
                    else
                        mSuche.BereichNummer = 99; //keine

                    // Search texts are upper-cased, trimmed and stripped of apostrophes.
                    mSuche.Text = txtSuche.Text.ToUpper().Trim();
                    if (txtUndOder.IsEnabled)
                        mSuche.Text2 = txtUndOder.Text.ToUpper().Trim();
                    else
                        mSuche.Text2 = "";
                    mSuche.Text = mSuche.Text.Replace("'", "");
                    mSuche.Text2 = mSuche.Text2.Replace("'", "");
                    mSuche.optText = cboSuche.SelectedIndex;
                    mSuche.Betrag = cboBetrag.SelectedIndex;
                    // Amount modes 3 to 5 read both amount boxes through Plausi. When it fails the
                    // method returns before Close, so the dialog stays open for correction.
                    if (mSuche.Betrag > 2)
                        if (!Plausi()) return;
                    mSuche.Steuer = cboSteuer.SelectedIndex;
                    mSuche.NurUngelesen = chkUnread.IsChecked.Value;
                    mSuche.NurDatei = chkDatei.IsChecked.Value;
                    mSuche.NurLastschrift = chkLast.IsChecked.Value;
                    mSuche.NurNotAuswertung = chkAusw.IsChecked.Value;
                    // The radio button decides between group and account mode, overriding what the
                    // combo handlers set.
                    mSuche.Gruppe = rbKontoGruppe.IsChecked.Value;
                    // The final dates come from the control of the chosen option, not from the
                    // values the date handlers stored earlier.
                    if (mSuche.optBereich == 0) //Bereich
                    {
                        mSuche.Von = ctBereich.DatumVonAsDate;
                        mSuche.Bis = ctBereich.DatumBisAsDate;
                    }
                    else if (mSuche.optBereich == 1) //Monat
                    {
                        DateTime dt = dtMonth.SelectedDate.Value;
                        // The end is the day before the first of the next month, e.g. 29 Feb 2024
                        // for any day in Feb 2024, also for a chosen 31st.
                        mSuche.Von = new DateTime(dt.Year, dt.Month, 1);
                        mSuche.Bis = mSuche.Von.AddMonths(1).AddDays(-1);
                    }
                    else if (mSuche.optBereich == 2) //Tag
                    {
                        mSuche.Von = dtDay.SelectedDate.Value;
                        mSuche.Bis = dtDay.SelectedDate.Value;
                    }
                    else if (mSuche.optBereich == 3) //von bis
                    {
                        mSuche.Von = dtVon.SelectedDate.Value;
                        mSuche.Bis = dtBis.SelectedDate.Value;
                        // A from-date after the to-date collapses the range to the single
                        // from-day.
                        if (mSuche.Von > mSuche.Bis)
                            mSuche.Bis = mSuche.Von;
                    }
                    mSuche.Markierung = txtMarkierung.Text;
                    GetHeader();
                    
                    // Set before Speichern, so the filter counts as accepted even if saving the
                    // template is cancelled.
                    DialogResult = true;
                    if (chkVorlage.IsChecked.Value)
                        Speichern();
                    break;
                case "cancel":
                    break;
                default:

                    break;
            }
            Close();
        }

        /// <summary>
        /// Joins the parts with " - " and then drops the last two characters, so "Ausgaben - "
        /// becomes "Ausgaben " with its trailing space. An empty header stays empty.
        /// </summary>
        private void GetHeader()
        {
            mSuchHeader = "";
            switch (cboBetrag.SelectedIndex)
            {
                case 1:
                    mSuchHeader = "Ausgaben - ";
                    break;
                case 2:
                    mSuchHeader = "Einnahmen - ";
                    break;
                default:
                    break;
            }
            switch (cboSteuer.SelectedIndex)
            {
                case 1:
                    mSuchHeader = mSuchHeader + "nicht steuer-relevant - ";
                    break;
                case 2:
                    mSuchHeader = mSuchHeader + "steuer-relevant - ";
                    break;
                default:
                    break;
            }
            if (txtMarkierung.Text != "")
                mSuchHeader = mSuchHeader + txtMarkierung.Text + " - ";
            // Any category other than 0, including "(alle)", adds its label.
            if (mSuche.Kategorie != 0)
                mSuchHeader = mSuchHeader + txtKategorie.Text + " - ";

            if (mSuche.NurUngelesen)
                mSuchHeader = mSuchHeader + "ungelesene Umsätze - ";
            if (mSuche.NurDatei)
                mSuchHeader = mSuchHeader + "nur Umsätze mit Datei - ";
            if (mSuchHeader.Length > 1)
                mSuchHeader = mSuchHeader.Substring(0, mSuchHeader.Length - 2);
        }

        /// <summary>
        /// Parses both amount boxes into mSuche. Only mode 3 compares them, and equal amounts pass.
        /// </summary>
        private bool Plausi()
        {
            mSuche.Betrag1 = MibelixProcs.BetragWert(txtBetrag1.Text);
            mSuche.Betrag2 = MibelixProcs.BetragWert(txtBetrag2.Text);
            if (mSuche.Betrag == 3)
            {
                if (mSuche.Betrag1 <= mSuche.Betrag2)
                    return true;
                else
                {
                    MessageBox.Show("Den Betrag 'von' ist grösser den Betrag 'bis'!", "Betrag von - bis",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtBetrag1.Focus();
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Serialises the filter into 21 tab-separated fields, in the order
        /// cboVorlage_SelectionChanged reads them. If the string equals the loaded template,
        /// nothing is asked and the selected row is rewritten. With no template loaded the user
        /// names a new one. With a changed template, frmVorlageSave offers overwriting it (Option
        /// 0) or saving under a new name. Cancelled or empty input ends without saving.
        /// </summary>
        private void Speichern()
        {
            List<string> sList = new List<string>();
            sList.Add(mSuche.optBereich.ToString());
            sList.Add(mSuche.BereichNummer.ToString());
            sList.Add(MibelixProcs.ConvDate2Hbci(mSuche.Von));
            sList.Add(MibelixProcs.ConvDate2Hbci(mSuche.Bis));
            sList.Add(mSuche.Text);
            sList.Add(mSuche.Text2);
            sList.Add(mSuche.optText.ToString());
            sList.Add(mSuche.Felder.ToString());
            sList.Add(mSuche.Konto.ToString());
            sList.Add(mSuche.KontoGruppe.ToString());
            sList.Add(mSuche.Gruppe ? "1" : "0");
            sList.Add(mSuche.Kategorie.ToString());
            sList.Add(mSuche.Markierung.ToString());
            sList.Add(mSuche.Betrag.ToString());
            sList.Add(mSuche.Betrag1.ToString());
            sList.Add(mSuche.Betrag2.ToString());
            sList.Add(mSuche.Steuer.ToString());
            sList.Add(mSuche.NurUngelesen ? "1" : "0");
            sList.Add(mSuche.NurDatei ? "1" : "0");
            sList.Add(mSuche.NurLastschrift ? "1" : "0");
            sList.Add(mSuche.NurNotAuswertung ? "1" : "0");

            string s = string.Join("\t", sList);

            //Ist s gleich der akt. Vorlage dann überschreiben, sonst speicherabfrage
            string sSql = "Select * from Daten ";
            bool bNew = false;
            bool bUpdate = false;
            ComboBoxItem cbItem = cboVorlage.SelectedItem as ComboBoxItem;
            int iUpdate = 0;
            string save_name = "";
            if (s != _Vorlage)
            {
                if (string.IsNullOrEmpty(_Vorlage))
                {
                    bNew = true;
                    string name = MibelixOption.InputBox("Vorlage speichern", "Wie möchten Sie diese Vorlage nennen?", "");
                    if (string.IsNullOrEmpty(name))
                        return;
                    int id = VorlageExists(name);
                    // An existing name is overwritten only after confirmation; iUpdate then points
                    // the save at that row.
                    if (id > 0)
                    {
                        if (MessageBox.Show("Eine Vorlage mit dem Namen " + name + " existiert bereits.\r\nMöchten Sie diese überschreiben ? ",
                        "Vorlage speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            return;
                        else
                        {
                            bNew = false;
                            bUpdate = true;
                            iUpdate = id;
                        }
                    }
                    save_name = name;
                }
                else
                {
                    frmVorlageSave f = new frmVorlageSave(cboVorlage.SelectedIndex > 0);
                    f.ShowDialog();
                    if (f.DialogResult.Value)
                    {
                        if (f.Option == 0) //überschreiben
                        {
                            bUpdate = true;
                            bNew = false;
                        }
                        else
                        {
                            save_name = f.SaveName;
                            bNew = true;
                            if (string.IsNullOrEmpty(save_name)) return;
                            int id = VorlageExists(save_name);
                            if (id > 0)
                            {
                                if (MessageBox.Show("Eine Vorlage mit dem Namen " + save_name + " existiert bereits.\r\nMöchten Sie diese überschreiben ? ",
                                "Vorlage speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                                    return;
                                else
                                {
                                    bNew = false;
                                    bUpdate = true;
                                    iUpdate = id;
                                }
                            }
                        }
                    }
                    else
                        return;
                }
            }
            // A new template opens the query on ID 0 and then adds a record. An update opens the
            // confirmed duplicate (iUpdate) or, failing that, the selected template row from its
            // TabIndex.
            if (bNew && !bUpdate)
                sSql = sSql + "where ID = 0";
            else if (iUpdate > 0)
                sSql = sSql + "where ID = " + iUpdate.ToString();
            else
                sSql = sSql + "where ID = " + cbItem.TabIndex.ToString();
            using (RecordSet rstDaten = new RecordSet(sSql, mDB))
            {
                rstDaten.MoveFirst();
                if (bNew)
                {
                    rstDaten.AddNew();
                    // A new row gets the current maximum ID plus one, Typ 20 and the entered name
                    // as Titel.
                    int iID = mDB.GetMax("ID", "Daten") + 1;
                    rstDaten.SetLong("ID", iID);
                    rstDaten.SetLong("Typ", 20);
                    rstDaten.SetValue("Titel", save_name);
                }
                rstDaten.SetValue("Daten", s);
                rstDaten.Update();
            }
        }

        /// <summary>
        /// Returns the ID of the first Typ 20 row with that title, or 0 if none exists. Apostrophes
        /// are doubled to keep the name inside the SQL string literal, and null counts as an empty
        /// name.
        /// </summary>
        private int VorlageExists(string sName)
        {
            StringBuilder sbSQl = new StringBuilder("Select * from Daten where Titel = '" + (sName ?? "").Replace("'", "''") + "'");
            int iID = 0;
            sbSQl.Append(" and Typ = " + 20.ToString());
            using (RecordSet rst = new RecordSet(sbSQl.ToString(), mDB))
            {
                rst.MoveFirst();
                if (!rst.EOF)
                    iID = rst.GetLong("ID");
            }
            return iID;
        }

        #endregion Buttons

        #endregion Events

        #region Markierung

        /// <summary>
        /// Menu item Names act as keys for Aktion_Clicked: "alle", "keine" and "mark_" followed by
        /// a colour reference. With MT940 allowed the colour markers come from Global.gFarben;
        /// otherwise three fixed markers are offered.
        /// </summary>
        private void FillContextMenu()
        {
            ContextMenu cmarkieren = new ContextMenu();
            cmarkieren.Items.Add(AddMenuItem("(alle)", "alle"));
            cmarkieren.Items.Add(AddMenuItem("(keine)", "keine"));
            cmarkieren.Items.Add(new System.Windows.Controls.Separator());

            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.MT940))
            {
                for (int x = 0; x < Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Count; x++)
                {
                    clsFarbe f = Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Farbe(x);
                    cmarkieren.Items.Add(AddMenuItem(f.Name, "mark_" + f.Ref.ToString(),true,  f.Color));
                }
            }
            else
            {
                cmarkieren.Items.Add(AddMenuItem("rote Markierung", "mark_4", true, 0x3030FF));
                cmarkieren.Items.Add(AddMenuItem("grüne Markierung", "mark_5", true, 0x24D424));
                cmarkieren.Items.Add(AddMenuItem("gelbe Markierung", "mark_6", true, 0x40E5FE));
            }
            txtMarkierung.ContextMenu = cmarkieren;
        }

        private void btnMarkierung_Click(object sender, RoutedEventArgs e)
        {
            txtMarkierung.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// A colour of 0 leaves the default background. Otherwise BitConverter splits the int,
        /// lowest byte first on little-endian machines, and the first three bytes become red, green
        /// and blue, so the value is read as 0x00BBGGRR.
        /// </summary>
        private MenuItem AddMenuItem(string Text, string Key, bool bEnabled = true, int color = 0)
        {
            MenuItem mnu = new MenuItem();
            mnu.Header = Text;
            mnu.Name = Key;
            mnu.IsEnabled = bEnabled;
            if (color != 0)
            {
                byte[] c = BitConverter.GetBytes(color);
                mnu.Background = new SolidColorBrush(Color.FromArgb(0xff, c[0], c[1], c[2]));
            }

            mnu.Click += Aktion_Clicked;
            return mnu;
        }

        /// <summary>
        /// "alle" sets Flag 0 and "keine" sets Flag -1, both with a white background. Any other
        /// name is parsed after its five-character "mark_" prefix, and a non-numeric rest gives key
        /// 0. In every case the text ends as the item header; OK stores it as Markierung, and
        /// FillForm matches it to replay this click.
        /// </summary>
        private void Aktion_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            if (mnu.Name == "")
                return;
            switch (mnu.Name)
            {
                case "alle":
                    txtMarkierung.Text = "(alle)";
                    mSuche.Flag = 0;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
                    break;
                case "keine":
                    txtMarkierung.Text = "(keine)";
                    mSuche.Flag = -1;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
                    break;
                case "last":
                    txtMarkierung.Text = "(Lastschrift)";
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(0xff, 0x12, 0x34, 0x56));
                    break;
                default:
                    int key = 0;
                    int.TryParse(mnu.Name.Substring(5), out key); //mark_xx
                    Markieren(key);
                    break;
            }
            txtMarkierung.Text = mnu.Header.ToString();
        }

        /// <summary>
        /// Looks the reference up in MibelixOption.Farben. When no colour has that reference, the
        /// background and Flag keep their previous values.
        /// </summary>
        private void Markieren(int key)
        {
            clsFarbe f = MibelixOption.Farben.Typ(clsFarben.eFarbTyp.enMarkieren).FarbeByRef(key);
            if (f != null)
            {
                byte[] c = BitConverter.GetBytes(f.Color);
                txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(0xff, c[0], c[1], c[2]));
                mSuche.Flag = key;
            }
        }
        #endregion Markierung



        #region Vorlagen

        /// <summary>
        /// mbLoaded is off while filling, so selecting "keine" at the end does not reset the
        /// search. Item 0 "keine" has an empty Tag and TabIndex 0. Each template row puts its title
        /// in Content, its data string in Tag and its row ID in TabIndex. mbLoaded is true on
        /// return whatever it was before.
        /// </summary>
        private void FillVorlage()
        {
            RecordSet rstDaten = new RecordSet("Select * from Daten where Typ = " + 20.ToString(), mDB);
            try
            {
                mbLoaded = false;
                cboVorlage.Items.Clear();
                ComboBoxItem cbItem = new ComboBoxItem();
                cbItem.Content = "keine";
                cbItem.Tag = "";
                cbItem.TabIndex = 0;
                cboVorlage.Items.Add(cbItem);
                rstDaten.MoveFirst();
                while (!rstDaten.EOF)
                {
                    cbItem = new ComboBoxItem();
                    cbItem.Content = rstDaten.GetValue("Titel");
                    cbItem.Tag = rstDaten.GetValue("Daten");
                    cbItem.TabIndex = rstDaten.GetLong("ID");
                    cboVorlage.Items.Add(cbItem);
                    rstDaten.MoveNext();
                }
            }
            finally
            {
                rstDaten?.Dispose();
            }
            btnVorlage.IsEnabled = false;
            cboVorlage.SelectedIndex = 0;
            mbLoaded = true;
        }
        /// <summary>
        /// Replaces mSuche with a new object, so from now on the UmsSuche property returns that
        /// object rather than the one given to the constructor.
        /// </summary>
        private void ResetSuche()
        {
            MibelixUmsSuche suche = new MibelixUmsSuche();
            mSuche = suche;
            FillForm();
        }
        #endregion Vorlage

        /// <summary>
        /// Copies mSuche into the controls. When mbLoaded is true the assignments fire the
        /// handlers, which write values back. A month date sets dtVon and dtBis to that month's
        /// bounds and so rewrites Von and Bis, and a day date sets Bis equal to Von.
        /// </summary>
        private void FillForm()
        {
            switch (mSuche.optBereich)
            {
                case 0:
                    rbBereich.IsChecked = true;
                    if (!string.IsNullOrEmpty(mSuche.Bereich))
                        ctBereich.Bereich = mSuche.Bereich;
                    break;
                case 1:
                    rbMonth.IsChecked = true;
                    dtMonth.SelectedDate = mSuche.Von;
                    break;
                case 2:
                    rbDay.IsChecked = true;
                    dtDay.SelectedDate = mSuche.Von;
                    break;
                case 3:
                    rbVon.IsChecked = true;
                    dtVon.SelectedDate = mSuche.Von;
                    dtBis.SelectedDate = mSuche.Bis;
                    break;
                default:
                    break;
            }
            txtSuche.Text = mSuche.Text;
            cboSuche.SelectedIndex = mSuche.optText;
            txtUndOder.Text = mSuche.Text2;
            cboFeld.SelectedIndex = mSuche.Felder;
            if (mSuche.Kategorie == 0)
                txtKategorie.Text = "(keine)";
            else if (mSuche.Kategorie == -2)
                txtKategorie.Text = "(Umbuchung)";
            else if (mSuche.Kategorie == MibelixUmsSuche.KATEGORIE_ALLE)
                txtKategorie.Text = "(alle)";
            else
                txtKategorie.Text = Global.gKat.NameByID(mSuche.Kategorie);

            // Restores the marker by finding the menu item whose header equals the saved
            // Markierung and replaying its click. The separator is skipped because it is not a
            // MenuItem.
            foreach (var menu in txtMarkierung.ContextMenu.Items)
            {
                if (menu is MenuItem)
                {
                    MenuItem mnu = menu as MenuItem;
                    if (mnu.Header.ToString() == mSuche.Markierung)
                    {
                        Aktion_Clicked(mnu, null);
                        break;
                    }
                }
            }
            cboBetrag.SelectedIndex = mSuche.Betrag;
            // Amount boxes are filled only for the modes that use them.
            if (mSuche.Betrag > 2)
            {
                txtBetrag1.Text = mSuche.Betrag1.ToString();
                txtBetrag2.Text = mSuche.Betrag2.ToString();
            }
            cboSteuer.SelectedIndex = mSuche.Steuer;
            chkUnread.IsChecked = mSuche.NurUngelesen;
            chkDatei.IsChecked = mSuche.NurDatei;
            chkLast.IsChecked = mSuche.NurLastschrift;
            chkAusw.IsChecked = mSuche.NurNotAuswertung;
            rbKonto.IsChecked = !mSuche.Gruppe;
            rbKontoGruppe.IsChecked = mSuche.Gruppe;
            // Account 0 selects "(alle Konten)". Otherwise the item with that ID is selected, and
            // if none matches the previous selection stays.
            if (mSuche.Konto > 0)
            {
                foreach (ComboBoxItem item in cboKonto.Items)
                {
                    if (item.TabIndex.ToString() == mSuche.Konto.ToString())
                    {
                        cboKonto.SelectedItem = item;
                        break;
                    }
                }
            }
            else
                cboKonto.SelectedIndex = 0;
        }
    }


}
