using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Wizard
{
    /// <summary>
    /// Wizard shell placed in a window: the list of steps on the left, the current page with its
    /// title, and the buttons Zurück, Weiter (Fertig stellen on the last page) and Schließen.
    /// The hosting window adds the pages with AddPage and reacts to the Btn*Clicked events.
    /// </summary>
    public partial class MibelixWizard : UserControl
    {
        /// <summary>
        /// One page with its step title and the caption of the button that leaves it forwards
        /// ("" for the standard caption).
        /// </summary>
        private class WizardSeite
        {
            public string Titel;
            public MibelixWizardPage Page;
            public string NextName;
        }

        private const string WEITER = "Weiter >";
        private const string FERTIG = "Fertig stellen";

        private List<WizardSeite> mSeiten = new List<WizardSeite>();
        private int mAktSeite = -1;

        public event EventHandler BtnCloseClicked;
        public event EventHandler BtnFinishClicked;
        public event EventHandler BtnForwardClicked;

        public MibelixWizard()
        {
            InitializeComponent();
            bdSchritte.Background = DialogFarbe();
        }

        #region Properties
        /// <summary>
        /// The main window (Global.Owner), as owner for the window hosting the wizard.
        /// </summary>
        public Window Owner
        {
            get { return Global.Owner; }
        }

        private Uri mBackImage = null;
        /// <summary>
        /// Picture behind the list of steps.
        /// </summary>
        public Uri BackImage
        {
            get { return mBackImage; }
            set
            {
                mBackImage = value;
                if (value == null) bdSchritte.Background = DialogFarbe();
                else bdSchritte.Background = new ImageBrush(new BitmapImage(value)) { Stretch = Stretch.UniformToFill };
            }
        }
        #endregion

        #region Pages
        /// <summary>
        /// Appends a page. sNextName is the caption of the forward button while it is shown
        /// (e.g. "Starten" on the last page), "" for Weiter / Fertig stellen.
        /// </summary>
        public void AddPage(string sTitel, MibelixWizardPage page, string sNextName)
        {
            WizardSeite seite = new WizardSeite();
            seite.Titel = sTitel;
            seite.Page = page;
            seite.NextName = sNextName ?? "";
            mSeiten.Add(seite);
            // The first page is shown once the wizard is on screen, so the window can finish
            // setting up its pages first.
            if (mAktSeite < 0 && IsLoaded) ShowPage(0);
            else SetButtons();
        }

        public int Count()
        {
            return mSeiten.Count;
        }

        /// <summary>
        /// Shows page iIndex and calls its OnLoad; if that fails, the page shown before stays.
        /// </summary>
        public void ShowPage(int iIndex)
        {
            if (iIndex < 0 || iIndex >= mSeiten.Count) return;
            int iAlt = mAktSeite;
            Anzeigen(iIndex);
            // Buttons are enabled before OnLoad, so a page may disable them there.
            btnZurueck.IsEnabled = iIndex > 0;
            btnWeiter.IsEnabled = true;
            btnFertig.IsEnabled = true;
            btnSchliessen.IsEnabled = true;
            if (!mSeiten[iIndex].Page.OnLoad() && iAlt >= 0 && iAlt != iIndex && iAlt < mSeiten.Count)
            {
                Anzeigen(iAlt);
                btnZurueck.IsEnabled = iAlt > 0;
            }
        }

        /// <summary>
        /// Removes every page after the first, e.g. when the first page's choice changes the
        /// way on; the first page is shown.
        /// </summary>
        public void RemoveAllButFirstPage()
        {
            if (mSeiten.Count > 1) mSeiten.RemoveRange(1, mSeiten.Count - 1);
            if (mAktSeite > 0) ShowPage(0);
            else
            {
                SetSchritte();
                SetButtons();
            }
        }

        /// <summary>
        /// Closes every page (their Closing events) and empties the wizard; a second call finds
        /// no pages.
        /// </summary>
        public void CloseAllPages()
        {
            foreach (WizardSeite seite in mSeiten) seite.Page.Close();
            mSeiten.Clear();
            ccSeite.Content = null;
            mAktSeite = -1;
            tbTitel.Text = "";
            SetSchritte();
            SetButtons();
        }

        /// <summary>
        /// Sets the caption of the forward button of page iIndex.
        /// </summary>
        public void ChangeNextName(int iIndex, string sName)
        {
            if (iIndex < 0 || iIndex >= mSeiten.Count) return;
            mSeiten[iIndex].NextName = sName ?? "";
            SetButtons();
        }

        public void EnableButton(MibelixWizardPage.Button btn, bool bEnable)
        {
            switch (btn)
            {
                case MibelixWizardPage.Button.Zurueck:
                    btnZurueck.IsEnabled = bEnable;
                    break;
                case MibelixWizardPage.Button.Weiter:
                    btnWeiter.IsEnabled = bEnable;
                    break;
                case MibelixWizardPage.Button.Fertig:
                    btnFertig.IsEnabled = bEnable;
                    break;
                case MibelixWizardPage.Button.Schliessen:
                    btnSchliessen.IsEnabled = bEnable;
                    break;
            }
        }
        #endregion

        #region Funktionen
        /// <summary>
        /// The dialog colour of the user's colour layout.
        /// </summary>
        private static Brush DialogFarbe()
        {
            return MibelixOption.Serializer.Colors.Farben.GetColor(SyleNoColors.eColors.eDlg);
        }

        private void Anzeigen(int iIndex)
        {
            mAktSeite = iIndex;
            WizardSeite seite = mSeiten[iIndex];
            // A page sits in one wizard at a time; it leaves a host it still shows in.
            ContentControl host = seite.Page.Parent as ContentControl;
            if (host != null && host != ccSeite) host.Content = null;
            ccSeite.Content = seite.Page;
            tbTitel.Text = seite.Titel;
            SetSchritte();
            SetButtons();
        }

        /// <summary>
        /// The step list: one line per page, the current one bold.
        /// </summary>
        private void SetSchritte()
        {
            spSchritte.Children.Clear();
            for (int i = 0; i < mSeiten.Count; i++)
            {
                MibelixTextBlock tb = new MibelixTextBlock();
                tb.Text = mSeiten[i].Titel;
                tb.Margin = new Thickness(0, 0, 0, 6);
                tb.TextWrapping = TextWrapping.Wrap;
                if (i == mAktSeite) tb.FontWeight = FontWeights.Bold;
                spSchritte.Children.Add(tb);
            }
        }

        /// <summary>
        /// The last page has Fertig stellen instead of Weiter; the forward button shows the
        /// page's own caption when it has one.
        /// </summary>
        private void SetButtons()
        {
            if (mAktSeite < 0 || mAktSeite >= mSeiten.Count)
            {
                btnZurueck.IsEnabled = false;
                btnWeiter.IsEnabled = false;
                return;
            }
            string sName = mSeiten[mAktSeite].NextName;
            bool bLetzte = mAktSeite == mSeiten.Count - 1;
            btnWeiter.Visibility = bLetzte ? Visibility.Collapsed : Visibility.Visible;
            btnFertig.Visibility = bLetzte ? Visibility.Visible : Visibility.Collapsed;
            btnWeiter.Content = sName.Length > 0 ? sName : WEITER;
            btnFertig.Content = sName.Length > 0 ? sName : FERTIG;
        }
        #endregion

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mAktSeite < 0 && mSeiten.Count > 0) ShowPage(0);
        }

        private void btnZurueck_Click(object sender, RoutedEventArgs e)
        {
            if (mAktSeite > 0) ShowPage(mAktSeite - 1);
        }

        /// <summary>
        /// Moves on only when the page's Plausi passes.
        /// </summary>
        private void btnWeiter_Click(object sender, RoutedEventArgs e)
        {
            if (mAktSeite < 0) return;
            if (!mSeiten[mAktSeite].Page.Plausi()) return;
            EventHandler handler = BtnForwardClicked;
            if (handler != null) handler(this, EventArgs.Empty);
            if (mAktSeite < mSeiten.Count - 1) ShowPage(mAktSeite + 1);
        }

        private void btnFertig_Click(object sender, RoutedEventArgs e)
        {
            if (mAktSeite < 0) return;
            if (!mSeiten[mAktSeite].Page.Plausi()) return;
            EventHandler handler = BtnFinishClicked;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void btnSchliessen_Click(object sender, RoutedEventArgs e)
        {
            EventHandler handler = BtnCloseClicked;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion
    }
}
