/*
 * Account tile that shows an account's name, optional balance and icon, and turns its context-menu
 * choices into MenuClick events carrying a command key and KontoId. Properties write straight into
 * the named XAML elements, so most of the visual state lives there; mSaldo, mStand, mIsSelected
 * and mIsEnabled hold the rest. The enabled flag is only read by the Foreground setters, so
 * IsEnabled must be set before the colors for a disabled tile to turn light gray. Selection paints
 * the background from the theme colors in the option serializer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixKontoInfo.xaml
    /// </summary>
    public partial class MibelixKontoInfo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Handlers receive one of the fixed keys raised below ("Kontenverwaltung", "ReadKonto",
        /// "ReadAll", "AuszugReadKonto", "AuszugReadAll") together with the tile's KontoId.
        /// </summary>
        public delegate void DelMenuClick (string key, int kontoId);
        public event DelMenuClick MenuClick;

        private bool mIsSelected = false;
        private string mSaldo = "";
        private string mStand = "";
        private bool mIsEnabled = true;
        /// <summary>
        /// Copied to the clipboard by the IBAN menu entry; when null or empty that entry does
        /// nothing.
        /// </summary>
        public String IBAN;
        /// <summary>
        /// Values of zero or less hide the per-account menu entries when the context menu opens.
        /// </summary>
        public int KontoId;

        /// <summary>
        /// Dependency property with default false, so it can be bound or styled; the CLR wrapper
        /// below only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
                        DependencyProperty.Register("IsActive", typeof(bool), typeof(MibelixKontoInfo),
                        new FrameworkPropertyMetadata(false));

        public MibelixKontoInfo()
        {
            InitializeComponent();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Gibt die Schriftfarbe des Kontononamens zurück
        /// </summary>
        public Brush Foreground
        {
            get
            {
                return base.Foreground;
            }
            // The base brush always takes the given value, but the name and balance text only
            // follow it while enabled; otherwise both are forced to LightGray.
            set
            {
                base.Foreground = value;

                if (mIsEnabled )
                {
                    this.tbName.Foreground = value;
                    this.tbSaldo.Foreground = value;
                }
                else
                {
                    this.tbName.Foreground = Brushes.LightGray;
                    this.tbSaldo.Foreground = Brushes.LightGray;
                }
            }
        }

        /// <summary>
        /// Gibt die Schriftfarbe des Saldos zurück
        /// </summary>
        public Brush ForegroundSaldo
        {
            get { return tbSaldo.Foreground; }
            set { 
                // Same enabled rule as Foreground, applied to the balance text alone; the getter
                // returns the brush the text block holds, which is LightGray for a disabled tile.
                if (mIsEnabled )
                {
                    this.tbSaldo.Foreground = value;
                }
                else
                {
                    this.tbSaldo.Foreground = Brushes.LightGray;
                }
            }
        }

        /// <summary>
        /// Display KontoName Bold
        /// </summary>
        public bool IsBold
        {
            get { return tbName .FontWeight == FontWeights.Bold ; }
            set {
                if (value == true)
                    tbName.FontWeight = FontWeights.Bold ;
                else
                    tbName.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Gibt zurück ob der Eintrag aktiv ist (enabled)
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled;  }
            set
            {
                // Only stores the flag; the text colors change on the next Foreground or
                // ForegroundSaldo assignment, not here.
                mIsEnabled = value;
            }
        }

        /// <summary>
        /// KontoIcon
        /// </summary>
        public ImageSource Icon
        {
            get { return imgIcon.Source ; }
            set { 
                imgIcon.Source = value;

                // A null image collapses the icon so it takes no space; any image makes it visible
                // again.
                if (value == null)
                {
                    imgIcon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    imgIcon.Visibility  = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Kontoname
        /// </summary>
        public string KontoName
        {
            get { return tbName.Text ; }
            set { tbName.Text = value ;}
        }

        /// <summary>
        /// Gibt den Saldo des Kontos zurück bzw. setzt diesen
        /// </summary>
        public string Saldo
        {
            get { return mSaldo; }
            set 
            {
                mSaldo = value;
                tbSaldo.Text = value;

                // Null or empty collapses the balance column to zero width; otherwise it sizes to
                // its text. mSaldo keeps the raw value, so the getter returns exactly what was
                // set.
                if (string.IsNullOrEmpty(value))
                {
                    rowSaldo.Width = new GridLength(0);
                }
                else
                {
                    rowSaldo.Width = System.Windows.GridLength.Auto;
                }
            }
        }

        /// <summary>
        /// Gibt die letzte Standinformation des Kontos zurück
        /// </summary>
        public String Stand
        {
            get { return mStand; }
            // Plain stored value; the setter touches no element.
            set { mStand = value; }
        }

        /// <summary>
        /// Selektiert Status, setzt den Hintergrund
        /// </summary>
        public bool Selected
        {
            get { return mIsSelected; }
            set
            {
                // Selection maps to the theme's Highlight color, deselection to
                // WindowTileBackground; the flag is stored after the brush is applied.
                if (value == true)
                {
                    bdMain.Background = Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.Highlight);
                }
                else
                {
                    bdMain.Background = Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.WindowTileBackground);
                }
                mIsSelected = value;
            }
        }

        private void mnuIban_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied when no IBAN is set.
            if (!string.IsNullOrEmpty(IBAN))
            {
                Procs.MibelixProcs.SetClipboardText(IBAN);
            }
        }

        private void mnuVerwaltung_Click(object sender, RoutedEventArgs e)
        {
            // All menu handlers share this pattern: with no subscriber the click is dropped.
            if (MenuClick != null)
            {
                MenuClick("Kontenverwaltung", KontoId);
            }
        }

        private void grdMain_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Entries that need a real account are collapsed for ids of zero or less; nothing in
            // this class sets them back to Visible, so they stay collapsed for this tile.
            if (KontoId <= 0)
            {
                mnuIban.Visibility  = Visibility.Collapsed;
                mnuAuszugReadKonto.Visibility  = Visibility.Collapsed;
                mnuReadKonto.Visibility  = Visibility.Collapsed;
            }
        }

        private void mnuReadKonto_Click(object sender, RoutedEventArgs e)
        {
             if (MenuClick != null)
            {
                MenuClick("ReadKonto", KontoId);
            }
        }

        private void mnuReadAll_Click(object sender, RoutedEventArgs e)
        {
             // Unlike ReadKonto, this entry stays visible for ids of zero or less, so handlers can
             // receive such an id here.
             if (MenuClick != null)
            {
                MenuClick("ReadAll", KontoId);
            }
        }

        private void mnuAuszugReadKonto_Click(object sender, RoutedEventArgs e)
        {
             if (MenuClick != null)
            {
                MenuClick("AuszugReadKonto", KontoId);
            }
        }

        private void mnuAuszugReadAll_Click(object sender, RoutedEventArgs e)
        {
             // Like ReadAll, this entry is never collapsed, so KontoId may be zero or negative
             // here.
             if (MenuClick != null)
            {
                MenuClick("AuszugReadAll", KontoId);
            }
        }
    }
}
