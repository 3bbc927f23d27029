/*
 * A password entry control that keeps a masked PasswordBox and a plain TextBox in the same slot,
 * and shows one of them depending on the show-password checkbox. chkShowPass_Click copies the
 * password across whenever the visible box changes, so Password reads from whichever box is
 * current. An optional upper-case mode forces capitals through CharacterCasing on the TextBox and
 * by rewriting the PasswordBox after each key; ShowUpperCase makes its chkUpper checkbox visible.
 * The IsChecked dependency property and the checkbox are kept in step through a change callback,
 * and each switch raises CheckBoxClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// Interaction logic for MibelixPassword.xaml
    /// </summary>
    public partial class MibelixPassword : UserControl
    {
        #region Constructor
        public MibelixPassword()
        {
            try
            {
                InitializeComponent();
                // The registered default of IsChecked is true, so setting false here is a real
                // change: it runs OnCheckBoxCheckedChangedEvent and starts the control in masked
                // mode.
                SetValue(CheckBoxCheckedProperty, false);
                RefreshControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPassword()", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves the IsChecked property at its
        /// registered default of true and only sets the checkbox caption.
        /// </summary>
        public MibelixPassword(string CheckText)
        {
            try
            {
                InitializeComponent();
                this.chkShowPass.Content = CheckText;
                RefreshControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPasswor(bool)", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region XAML Properties
        public static readonly DependencyProperty CheckBoxVisibleProperty =
           DependencyProperty.Register("CheckBoxVisible",
               typeof(bool), typeof(Controls.MibelixPassword), new PropertyMetadata(true, OnCaptionVisibilityChangedEvent));

        /// <summary>
        /// Registered under the name IsChecked. Bindings and styles set it through SetValue without
        /// the CLR setter, so in that case the change callback is what updates the checkbox.
        /// </summary>
        public static readonly DependencyProperty CheckBoxCheckedProperty =
           DependencyProperty.Register("IsChecked",
               typeof(bool), typeof(Controls.MibelixPassword), new PropertyMetadata(true, OnCheckBoxCheckedChangedEvent));
                       

        #endregion

        #region Properties
        public enum eModus { Standard, Gross}

        public event CheckBoxClickEventHandler CheckBoxClicked;
        public delegate void CheckBoxClickEventHandler(bool bChecked);
        
        public bool CheckBoxVisible
        {
            get { return (bool)GetValue(CheckBoxVisibleProperty); }
            set { SetValue(CheckBoxVisibleProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(CheckBoxCheckedProperty); }
            set {
                try
                {
                    // The checkbox is set before SetValue, so the change callback finds the two
                    // equal and skips its own click call. chkShowPass_Click then runs exactly
                    // once, here.
                    this.chkShowPass.IsChecked = value;
                    SetValue(CheckBoxCheckedProperty, value);
                    chkShowPass_Click(null, null);
                }
                catch { }
            }
        }
                
        public string Password
        {
            get
            {
                // In text mode the TextBox content is returned as typed. In masked mode the
                // password is trimmed and, with UseUpperCase, upper-cased, so " abc " becomes
                // "ABC".
                if (this.chkShowPass.IsChecked.Value) return this.txtPass1.Text;
                else
                {
                    if (_UseUpperCase) return this.Pass1.Password.Trim().ToUpper();
                    else return this.Pass1.Password.Trim();
                }
            }
            set
            {
                // Both boxes get the value, so either can be shown without a copy.
                this.txtPass1.Text = value;
                this.Pass1.Password = value;
            }
        }

        public string CheckBoxCaption
        {
            get { return this.chkShowPass.Content.ToString(); }
            set { this.chkShowPass.Content = value; }
        }

        public int MaxLength
        {
            get { return this.txtPass1.MaxLength; }
            set
            {
                this.txtPass1.MaxLength = value;
                this.Pass1.MaxLength = value;
            }
        }

        public int SelectionStart
        {
            get { return this.txtPass1.SelectionStart; }
            set
            {
                this.txtPass1.SelectionStart = value;
                // The PasswordBox gets a one-character selection at the same index, so 3 selects
                // the fourth character. The getter reads only the TextBox.
                SetSelection(this.Pass1, value, 1);
            }
        }

        private bool _ShowUpperCase = false;
        public bool ShowUpperCase
        {
            get { return _ShowUpperCase; }
            set
            {
                _ShowUpperCase = value;
                RefreshControl();
            }
        }


        private bool _UseUpperCase = false;
        public bool UseUpperCase
        {
            get { return _UseUpperCase; }
            set
            {
                // Existing text is not re-cased here. CharacterCasing only affects typed
                // characters, and the PasswordBox is rewritten only in Pass1_PreviewKeyUp or
                // chkUpper_Click.
                this._UseUpperCase = value;
                this.chkUpper.IsChecked = _UseUpperCase;
                txtPass1.CharacterCasing = _UseUpperCase ? CharacterCasing.Upper : CharacterCasing.Normal;
            }

        }

       

        private eModus _Modus = eModus.Standard;
        /// <summary>
        /// Write-only: Standard gives both boxes font size 12, any other mode gives 16.
        /// </summary>
        public eModus Modus
        {
            set
            {
                _Modus = value;
                if (_Modus == eModus.Standard)
                {
                    Pass1.FontSize = 12;
                    txtPass1.FontSize = 12;
                }
                else
                {
                    Pass1.FontSize = 16;
                    txtPass1.FontSize = 16;
                }

            }
        }
        #endregion

        #region Funktionen
        /// <summary>
        /// Sizes the control for the upper-case checkbox: 40 high with chkUpper visible, 23 with it
        /// collapsed. Called from both constructors and the ShowUpperCase setter.
        /// </summary>
        private void RefreshControl()
        {
            if (_ShowUpperCase)
            {
                this.Height = 40;
                chkUpper.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Height = 23;
                chkUpper.Visibility = System.Windows.Visibility.Collapsed;
            }

        }
        #endregion 

        #region SetFocus
        public void SetFocus()
        {
            if (this.chkShowPass.IsChecked.Value) this.txtPass1.Focus();
            else this.Pass1.Focus();
        }

        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // Calls the PasswordBox's non-public instance method Select through reflection,
            // passing start and length.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
        #endregion 

        #region Events 
        private static void OnCaptionVisibilityChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Controls.MibelixPassword pass = obj as Controls.MibelixPassword;
                // False uses Hidden rather than Collapsed, so the checkbox keeps its space in the
                // layout.
                if ((bool)e.NewValue) pass.chkShowPass.Visibility = System.Windows.Visibility.Visible;
                else pass.chkShowPass.Visibility = System.Windows.Visibility.Hidden;
            }
            catch { }
        }

        private static void OnCheckBoxCheckedChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // For any other type, as yields null; the resulting exception is swallowed by the
                // empty catch.
                Controls.MibelixPassword pass = obj as Controls.MibelixPassword;
                bool bNew = (bool)e.NewValue;
                // Comparing first means that when the IsChecked setter has already set the
                // checkbox, the click logic is not repeated here.
                if (pass.chkShowPass.IsChecked != bNew)
                {
                    pass.chkShowPass.IsChecked = bNew;
                    pass.chkShowPass_Click(null, null);
                }
            }
            catch { }
        }
        
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string sEx = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(sEx, "MibelixPassword", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops the dispatcher from passing it on after the
            // message box.
            e.Handled = true;
        }
        #endregion


        #region ControlReady

        public static CustomPopupPlacementCallback SimplePlacementCallback
        {
            get { return new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(GetSimplePlacement); }
        }

        public static CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                // A single placement at (0,0) relative to the target puts the popup's top-left
                // corner on the target's top-left. PrimaryAxis None gives it no preferred axis
                // when it must be moved on screen.
                return new CustomPopupPlacement[]
                {
                    new CustomPopupPlacement()
                    {
                        Point = new Point(0,0),
                        PrimaryAxis = PopupPrimaryAxis.None
                    }
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPassword: Placement", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }


        private void chkShowPass_Click(object sender, RoutedEventArgs e)
        {
            bool bChecked = chkShowPass.IsChecked.Value;
            // Showing text: the password is copied into the TextBox, upper-cased when UseUpperCase
            // is on. Hidden rather than Collapsed keeps both boxes in the same layout slot.
            if (bChecked)
            {
                if (_UseUpperCase) this.txtPass1.Text = this.Pass1.Password.ToUpper();
                else this.txtPass1.Text = this.Pass1.Password;
                this.txtPass1.Visibility = System.Windows.Visibility.Visible;
                this.Pass1.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Masking again: whatever was typed in the TextBox becomes the password.
                this.Pass1.Password = this.txtPass1.Text;
                this.txtPass1.Visibility = System.Windows.Visibility.Hidden;
                this.Pass1.Visibility = System.Windows.Visibility.Visible;
            }
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call cannot lead to a call on null.
            CheckBoxClickEventHandler eventHandler = CheckBoxClicked;
            if (eventHandler != null)
            {
                eventHandler(bChecked);
            }
        }

        #endregion

        /// <summary>
        /// Upper-cases the visible box's content after each key release when UseUpperCase is on.
        /// chkUpper_Click also calls it with null arguments to re-case text that is already there.
        /// </summary>
        private void Pass1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (_UseUpperCase)
            {
                if (Pass1.Visibility == System.Windows.Visibility.Visible)
                {
                    string sUpper = this.Pass1.Password.ToUpper();
                    // Rewriting only on a difference avoids resetting the password on every key.
                    // Afterwards the caret goes to the end (start = length, length 0), so typing
                    // continues there.
                    if (sUpper != this.Pass1.Password)
                    {
                        this.Pass1.Password = sUpper;
                        SetSelection(this.Pass1, sUpper.Length, 0);
                    }
                }
                else
                {
                    this.txtPass1.Text = this.txtPass1.Text.ToUpper();
                }
            }
        }

        private void chkUpper_Click(object sender, RoutedEventArgs e)
        {
            this._UseUpperCase = chkUpper.IsChecked.Value;
            // Re-cases existing text with _UseUpperCase already updated. Turning the option off
            // leaves existing capitals as they are.
            Pass1_PreviewKeyUp(null, null);
            this.txtPass1.CharacterCasing = this._UseUpperCase ? CharacterCasing.Upper : CharacterCasing.Normal;
        }
    }
}
