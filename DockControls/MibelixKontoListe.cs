using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Liste der Konten als Kacheln (MibelixKontoInfo): Add sammelt die Konten, Show zeigt sie,
    /// mit der Kachel "Alle Konten" (KontoId 0) vorn und dem Link "Neues Konto anlegen" hinten.
    /// Ein Klick auf eine Kachel wählt das Konto (KontoClick); Kacheln, die auf der Seite nicht
    /// gelten (enabled false), sind grau und nicht wählbar. Das Kontextmenü der Kacheln und der
    /// Link melden sich mit MenuClick (Link: Schlüssel "KontoNeu").
    /// </summary>
    public class MibelixKontoListe : UserControl
    {
        public const string KEY_NEU = "KontoNeu";

        public delegate void DelKontoClick(int kontoId);
        public event DelKontoClick KontoClick;
        public event MibelixKontoInfo.DelMenuClick MenuClick;

        private StackPanel spKonten;
        private List<MibelixKontoInfo> mItems = new List<MibelixKontoInfo>();
        private int mKontoID = -1;

        public MibelixKontoListe()
        {
            spKonten = new StackPanel();
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = spKonten };
        }

        /// <summary>
        /// Die Kacheln, mit "Alle Konten" (KontoId 0), sobald Show es eingefügt hat.
        /// </summary>
        public List<MibelixKontoInfo> Items
        {
            get { return mItems; }
        }

        public void Clear()
        {
            mItems.Clear();
            spKonten.Children.Clear();
            mKontoID = -1;
        }

        public void Add(string name, string saldo, int kontoId, ImageSource icon, string stand, string iban, bool bold, bool enabled)
        {
            MibelixKontoInfo kachel = new MibelixKontoInfo();
            kachel.KontoName = name;
            kachel.Saldo = saldo;
            kachel.KontoId = kontoId;
            kachel.Icon = icon;
            kachel.Stand = stand;
            kachel.IBAN = iban;
            kachel.IsBold = bold;
            kachel.IsEnabled = enabled;
            // Foreground after IsEnabled: a tile that does not apply here is painted grey.
            kachel.Foreground = Brushes.Black;
            if (!string.IsNullOrEmpty(stand)) kachel.ToolTip = stand;
            kachel.Selected = false;
            kachel.MenuClick += Kachel_MenuClick;
            kachel.MouseLeftButtonUp += Kachel_MouseLeftButtonUp;
            mItems.Add(kachel);
        }

        /// <summary>
        /// Zeigt die gesammelten Konten; alleKonten setzt die Kachel "Alle Konten" davor, neuLink
        /// den Link zum Anlegen eines Kontos dahinter.
        /// </summary>
        public void Show(bool neuLink, bool alleKonten, ImageSource iconAlle)
        {
            spKonten.Children.Clear();
            if (alleKonten && !mItems.Exists(k => k.KontoId == 0))
            {
                Add("Alle Konten", "", 0, iconAlle, "", "", false, true);
                MibelixKontoInfo alle = mItems[mItems.Count - 1];
                mItems.RemoveAt(mItems.Count - 1);
                mItems.Insert(0, alle);
            }
            foreach (MibelixKontoInfo kachel in mItems) spKonten.Children.Add(kachel);

            if (neuLink)
            {
                Hyperlink link = new Hyperlink(new Run("Neues Konto anlegen"));
                link.Click += (s, e) =>
                {
                    if (MenuClick != null) MenuClick(KEY_NEU, 0);
                };
                spKonten.Children.Add(new TextBlock(link) { Margin = new Thickness(6, 6, 2, 2) });
            }
            KontoID = mKontoID;
        }

        /// <summary>
        /// Das gewählte Konto (0: Alle Konten); setzen markiert seine Kachel.
        /// </summary>
        public int KontoID
        {
            get { return mKontoID; }
            set
            {
                mKontoID = value;
                foreach (MibelixKontoInfo kachel in mItems)
                {
                    bool gewaehlt = kachel.KontoId == value;
                    kachel.Selected = gewaehlt;
                    if (gewaehlt) kachel.BringIntoView();
                }
            }
        }

        private void Kachel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MibelixKontoInfo kachel = (MibelixKontoInfo)sender;
            if (!kachel.IsEnabled) return;
            KontoID = kachel.KontoId;
            if (KontoClick != null) KontoClick(kachel.KontoId);
        }

        private void Kachel_MenuClick(string key, int kontoId)
        {
            if (MenuClick != null) MenuClick(key, kontoId);
        }
    }
}
