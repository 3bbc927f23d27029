/*
 * Edits one filter rule held in a MibelixRegel. A checkbox turns the rule on, a text box holds the
 * search text and cbo picks the condition. For additional rules, cboRegel picks the field and a
 * delete button raises RegelDelete with the rule's LfdNr. Event handlers write each UI change
 * straight into the rule object, while the Regel and Titel setters push values the other way and
 * set the short code RegelKurz. Plausi validates checked rules and leaves a message in PlausiText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Controls
{
    public partial class MibelixRegelEdit : UserControl
    {
        /// <summary>
        /// Shared with the caller: every handler writes into this object, so whoever passed it in
        /// sees the edits.
        /// </summary>
        MibelixRegel _regel;
        /// <summary>
        /// Texts longer than this make CheckLength show the btnR button.
        /// </summary>
        const int MAX_LENGTH = 35;

        #region Constructor
        public MibelixRegelEdit()
        {
            InitializeComponent();
            _regel = new MibelixRegel();
            Init();
        }

        public MibelixRegelEdit(MibelixRegel regel)
        {
            InitializeComponent();
            // The given rule is stored but not shown in the controls; only the Regel setter copies
            // its values into them.
            _regel = regel;
            Init();
        }
        #endregion

        #region Events
        public delegate void RegelDeleteEventHandler(int Row);
        public event RegelDeleteEventHandler RegelDelete;
        #endregion

        #region Properties
        public bool Checked
        {
            get { return _regel.Checked; }
            set { _regel.Checked = value; }
        }


        private string mPlausi = "";
        public bool Plausi
        {
            // Each read revalidates and replaces PlausiText, so read Plausi before PlausiText.
            get { return GetPlausi(); }
        }
        public string PlausiText
        {
            get { return mPlausi; }
        }

        public MibelixRegel Regel
        {
            get { return _regel; }
            set
            {
                _regel = value;
                // A rule without text keeps the control's current text, condition and check state.
                // A rule with text is loaded and marked checked.
                if (!string.IsNullOrEmpty(_regel.Text))
                {
                    txt.Text = _regel.Text;
                    cbo.SelectedIndex = _regel.cbo;
                    _regel.Checked = true;
                    chk.IsChecked = true;
                }
                if (_regel.IsZusatz)
                {
                    bntDelete.Visibility = System.Windows.Visibility.Visible;
                    cboRegel.Visibility = System.Windows.Visibility.Visible;
                    lblRegel.Visibility = System.Windows.Visibility.Collapsed;
                    // Index 0 is the fallback when no item's content equals Zusatz.
                    cboRegel.SelectedIndex = 0;
                    foreach (System.Windows.Controls.ComboBoxItem item in cboRegel.Items)
                        if (item.Content.ToString() == _regel.Zusatz)
                        {
                            cboRegel.SelectedItem = item;
                            break;
                        }
                }

            }
        }

        public string Text
        {
            get { return _regel.Text; }
            set
            {
                _regel.Text = value;
                txt.Text = value;

            }
        }

        public string Titel
        {
            get { return lblRegel.Content.ToString(); }
            set
            {
                // The label is set first because cbo_SelectionChanged, reached through
                // LoadBetragCombo, checks it for Betrag. Titles not listed leave RegelKurz
                // unchanged.
                lblRegel.Content = value;
                switch (value)
                {
                    case "Name":
                        _regel.RegelKurz = "E";
                        break;
                    case "Verwendungszweck":
                        _regel.RegelKurz = "V";
                        break;
                    case "Konto/IBAN":
                        _regel.RegelKurz = "K";
                        break;
                    case "Betrag":
                        LoadBetragCombo();
                        break;
                    case "BLZ/BIC":
                        _regel.RegelKurz = "C";
                        break;
                    case "Buchungstext":
                        _regel.RegelKurz = "T";
                        break;
                    case "Irgendwo":
                        _regel.RegelKurz = "A";
                        break;
                }
            }
        }

        public bool ShowRegelCombo
        {
            // The delete button's visibility stands for the whole combo state.
            get { return bntDelete.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                lblRegel.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                bntDelete.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                cboRegel.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public int SelectedBedingung
        {
            get { return cbo.SelectedIndex; }
            set { cbo.SelectedIndex = value; }
        }

        public int SelectedRegel
        {
            get { return cboRegel.SelectedIndex; }
            set { cboRegel.SelectedIndex = value; }
        }
        #endregion

        #region Funktionen
        private void Init()
        {
            cbo.SelectedIndex = 0;
        }

        private void LoadBetragCombo()
        {
            // Replaces the condition choices with three amount comparisons whose TabIndex matches
            // their position.
            cbo.Items.Clear();
            ComboBoxItem item = new ComboBoxItem();
            item.Content = "ist genau";
            item.TabIndex = 0;
            cbo.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "ist kleiner";
            item.TabIndex = 1;
            cbo.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "ist größer";
            item.TabIndex = 2;
            cbo.Items.Add(item);
            cbo.SelectedIndex = 0;
            // The direct call sets RegelKurz to BG and cbo to 0 for the new first item without
            // relying on a selection event.
            cbo_SelectionChanged(null,null);
        }

        private bool GetPlausi()
        {
            mPlausi = "";
            // Unchecked rules always pass. A checked rule needs at least 2 characters, spaces
            // included; with label Name and text "A", the default message starting with "Name:" is
            // set and false is returned.
            if (chk.IsChecked.Value)
            {
                if (txt.Text.Length < 2)
                {
                    switch (lblRegel.Content.ToString())
                    {
                        case "Konto/IBAN":
                            mPlausi = "Bitte geben Sie die Kontonummer / IBAN ein.";
                            break;
                        case "Betrag":
                            mPlausi = "Bitte geben Sie den Betrag ein.";
                            break;
                        case "BLZ/BIC":
                            mPlausi = "Bitte geben Sie  die BLZ / BIC ein.";
                            break;
                        default:
                            mPlausi = lblRegel.Content.ToString() + ": Bitte geben Sie als Bedingung mindestens 2 Buchstaben ein.";
                            break;
                    }
                }
            }
            return mPlausi.Length == 0;
        }
        
        #endregion

        #region Events
        private void chk_Click(object sender, RoutedEventArgs e)
        {
            _regel.Checked = chk.IsChecked.Value;
        }

        private void bntDelete_Click(object sender, RoutedEventArgs e)
        {
            RegelDeleteEventHandler eventHandler = RegelDelete;
            if (eventHandler != null)
            {
                eventHandler(_regel.LfdNr);
            }
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Amount rules put the comparison into RegelKurz: index 0 gives BG, 1 gives B<, and
            // any other index gives B>.
            if (lblRegel.Content.ToString() == "Betrag") 
            { 
                if (cbo.SelectedIndex == 0) _regel.RegelKurz = "BG"; 
                else if (cbo.SelectedIndex == 1) _regel.RegelKurz = "B<"; 
                else _regel.RegelKurz = "B>"; 
            }
            _regel.cbo = cbo.SelectedIndex;
        }


        private void cboRegel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the field choice to a short code. Indexes other than 0 to 2, including -1,
            // leave RegelKurz as it was.
            switch (cboRegel.SelectedIndex)
            {
                case 0:
                    _regel.RegelKurz = "T";
                    break;
                case 1:
                    _regel.RegelKurz = "E";
                    break;
                case 2:
                    _regel.RegelKurz = "V";
                    break;
            }

        }
                
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            _regel.Text = txt.Text;
            // Typing text checks the rule; clearing it, or leaving only spaces, unchecks it.
            chk.IsChecked =  (_regel.Text.Trim().Length > 0);
            _regel.Checked = chk.IsChecked.Value;
            CheckLength();
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            // When the box loses focus, amount texts are replaced with the result of
            // MibelixProcs.FormatBetrag; empty text is left alone.
            if (lblRegel.Content.ToString() == "Betrag")
            {
                if (!string.IsNullOrEmpty(txt.Text))
                    txt.Text = MibelixProcs.FormatBetrag(_regel.Text);

            }
        }

        private void CheckLength()
        {
            // For example, 36 characters shows btnR and adds a right margin of 10 to make room for
            // it; 35 or fewer hide it again.
            if (_regel.Text.Length > MAX_LENGTH)
            {
                btnR.Visibility = Visibility.Visible;
                txt.Margin = new Thickness(0, -2, 10, 0);
            }
            else
            {
                btnR.Visibility = Visibility.Collapsed;
                txt.Margin = new Thickness(0,-2,0, 0);
            }
        }

        private void txt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CheckLength();
        }

        private void txt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            CheckLength();
        }

        private void btnR_Click(object sender, RoutedEventArgs e)
        {
            // Moves the caret one place right and gives the box focus back from the button.
            txt.SelectionStart += 1;
            txt.Focus();
            CheckLength();
        }

        private void btnL_Click(object sender, RoutedEventArgs e)
        {
            // The check keeps SelectionStart from going below zero.
            if (txt.SelectionStart > 0) txt.SelectionStart -= 1;
            txt.Focus();
            CheckLength();
        }
        #endregion
    }
}
