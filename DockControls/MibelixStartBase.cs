using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Dockfläche aus den gespeicherten Dockleisten (DockBar) der Seite Key: oben (Top) und unten
    /// (Bottom) Elemente über die ganze Breite, dazwischen bis zu drei Spalten (Left, Right,
    /// Column3). Die Höhe eines Elements ist sein Anteil an seinem Bereich; Elemente, die nicht in
    /// der Größe änderbar oder minimiert sind, haben die Höhe ihres Inhalts. Zwischen den Spalten
    /// und den Elementen eines Bereichs liegen Trennleisten (nicht in der Vorschau). Was der
    /// Benutzer ändert, geht in die Dockleisten zurück (nicht mit DoNotSave und in der Vorschau).
    /// </summary>
    public class MibelixStartBase : UserControl
    {
        public delegate void ResizeDel(MibelixDockItemBase item);
        public delegate void MenuClickDel(string ItemKey, string MenuKey);
        public delegate void MenuOpenDel(string key, ref ContextMenu conMenu);

        /// <summary>
        /// Eine Trennleiste wurde gezogen: bei einer Spalte mit dem ersten Element der Spalte links
        /// (Left) bzw. der dritten Spalte (Column3), bei einer Zeile mit dem Element darüber.
        /// </summary>
        public event ResizeDel Resize;
        public event MenuClickDel MenuClick;
        public event MenuOpenDel MenuOpen;

        private const int SPLITTER = 5;

        protected Grid mDock;
        protected int mRowsTop = 0;
        protected int mRowsLeft = 0;
        protected int mRowsBottom = 0;

        private List<FrameworkElement> mElemente = new List<FrameworkElement>();
        private Grid mTop;
        private Grid mBottom;
        private Grid[] mSpalten = new Grid[0];

        public MibelixStartBase()
        {
            Items = new List<MibelixDockItem>();
            Key = "Uebersicht";
            Columns = 1;
            BreiteColumn1 = 50;
            BreiteColumn2 = 50;
        }

        public List<MibelixDockItem> Items { get; private set; }

        /// <summary>
        /// Seite der Dockleisten im Serializer.
        /// </summary>
        public string Key { get; set; }

        public int Columns { get; set; }

        /// <summary>
        /// Spaltenbreiten als Anteile: bei zwei Spalten links von 100, bei drei Spalten die ersten
        /// beiden von 150. Ohne gültige Werte (z.B. 0) sind die Spalten gleich breit.
        /// </summary>
        public int BreiteColumn1 { get; set; }
        public int BreiteColumn2 { get; set; }

        public bool LoadFinished { get; set; }
        public bool IsPreview { get; set; }
        public bool DoNotSave { get; set; }

        /// <summary>
        /// Legt die Elemente aus den Dockleisten der Seite Key an; bBreiten übernimmt die
        /// Spaltenbreiten der Übersicht aus den Einstellungen.
        /// </summary>
        public void LoadLayout(bool bBreiten)
        {
            foreach (MibelixDockItem alt in Items) alt.AddControl(null);
            Items.Clear();
            Clear();
            List<DockBar> bars = MibelixOption.Serializer.DockBars(Key);
            if (bars != null)
            {
                foreach (DockBar db in bars)
                {
                    MibelixDockItem item = new MibelixDockItem();
                    item.Key = db.Key;
                    item.Title = db.Titel;
                    SetItem(item, db);
                    Items.Add(item);
                }
            }
            if (bBreiten) LeseBreiten();
        }

        /// <summary>
        /// Übernimmt Lage, Höhe und Zustand der Dockleisten in die vorhandenen Elemente, ohne dass
        /// jedes Element die Fläche neu aufbaut.
        /// </summary>
        public void ReLoadLayout(bool bBreiten)
        {
            List<DockBar> bars = MibelixOption.Serializer.DockBars(Key);
            if (bars != null)
            {
                foreach (DockBar db in bars)
                {
                    MibelixDockItem item = Items.FirstOrDefault(el => el.Key == db.Key);
                    if (item == null) continue;
                    item.DoRefresh = false;
                    SetItem(item, db);
                    item.DoRefresh = true;
                }
            }
            if (bBreiten) LeseBreiten();
        }

        /// <summary>
        /// Nimmt die Steuerelemente aus dem Panel; sie gehen der Reihe nach an die Elemente. Ein
        /// leeres Panel lässt die zuvor genommenen stehen.
        /// </summary>
        public void SaveControls(Panel sp)
        {
            if (sp == null || sp.Children.Count == 0) return;
            mElemente.Clear();
            while (sp.Children.Count > 0)
            {
                FrameworkElement el = (FrameworkElement)sp.Children[0];
                sp.Children.RemoveAt(0);
                mElemente.Add(el);
            }
        }

        /// <summary>
        /// Das n-te Steuerelement geht an das n-te Element (Reihenfolge der Dockleisten).
        /// </summary>
        public void AddControlsToItems()
        {
            for (int i = 0; i < mElemente.Count && i < Items.Count; i++)
            {
                Items[i].AddControl(mElemente[i]);
            }
        }

        /// <summary>
        /// Baut die Fläche aus den offenen und minimierten Elementen neu auf, nach Lage und Pos;
        /// Pos wird dabei 1..n durchnummeriert.
        /// </summary>
        public virtual void CreateGrid()
        {
            Clear();
            Columns = 1;
            foreach (MibelixDockItem item in Items)
            {
                if (item.State == DockState.Hidden) continue;
                if (item.Align == DockAlign.Left || item.Align == DockAlign.Right)
                {
                    if (Columns == 1) Columns = 2;
                }
                else if (item.Align == DockAlign.Column3)
                {
                    Columns = 3;
                    break;
                }
            }
            CreateColumns(Columns);

            mRowsTop = 0;
            mRowsLeft = 0;
            mRowsBottom = 0;
            int iNr = 0;
            foreach (MibelixDockItem item in Items.OrderBy(el => el.Align).ThenBy(el => el.Pos).ToList())
            {
                iNr++;
                item.Pos = iNr;
                if (item.State == DockState.Hidden) continue;
                AddRow(item);
                AddElement(item);
                if (item.Align == DockAlign.Top) mRowsTop++;
                else if (item.Align == DockAlign.Left) mRowsLeft++;
                else if (item.Align == DockAlign.Bottom) mRowsBottom++;
            }
        }

        /// <summary>
        /// Leert die Fläche; die Elemente behalten ihre Steuerelemente.
        /// </summary>
        public void Clear()
        {
            if (mDock == null) return;
            if (mTop != null) mTop.Children.Clear();
            if (mBottom != null) mBottom.Children.Clear();
            foreach (Grid spalte in mSpalten) spalte.Children.Clear();
            mDock.Children.Clear();
            mDock.RowDefinitions.Clear();
            mDock.ColumnDefinitions.Clear();
            mTop = null;
            mBottom = null;
            mSpalten = new Grid[0];
        }

        /// <summary>
        /// Legt die Spalten (mit Trennspalten dazwischen) und die Bereiche oben, Mitte, unten an.
        /// </summary>
        public void CreateColumns(int anzahl)
        {
            if (anzahl < 1) anzahl = 1;
            double[] anteile = SpaltenAnteile(anzahl);
            for (int i = 0; i < anzahl; i++)
            {
                if (i > 0) mDock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SPLITTER) });
                mDock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(anteile[i], GridUnitType.Star) });
            }
            for (int r = 0; r < 3; r++) mDock.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            mTop = NeuerBereich(0, 0, mDock.ColumnDefinitions.Count);
            mBottom = NeuerBereich(2, 0, mDock.ColumnDefinitions.Count);
            mSpalten = new Grid[anzahl];
            for (int i = 0; i < anzahl; i++)
            {
                mSpalten[i] = NeuerBereich(1, 2 * i, 1);
                if (i > 0 && !IsPreview)
                {
                    GridSplitter gs = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, ResizeDirection = GridResizeDirection.Columns, ResizeBehavior = GridResizeBehavior.PreviousAndNext, Background = Brushes.Transparent, Tag = i };
                    Grid.SetRow(gs, 1);
                    Grid.SetColumn(gs, 2 * i - 1);
                    gs.DragCompleted += Spalte_DragCompleted;
                    mDock.Children.Add(gs);
                }
            }
        }

        /// <summary>
        /// Fügt im Bereich des Elements seine Zeile an, nach einer Trennleiste, wenn es und das
        /// Element davor in der Größe änderbar sind.
        /// </summary>
        public void AddRow(MibelixDockItemBase item)
        {
            Grid bereich = Bereich(item);
            bool anteil = item.State == DockState.Open && item.CanResize;
            int anzahl = bereich.RowDefinitions.Count;
            if (anteil && !IsPreview && anzahl > 0 && bereich.RowDefinitions[anzahl - 1].Height.IsStar)
            {
                bereich.RowDefinitions.Add(new RowDefinition { Height = new GridLength(SPLITTER) });
                GridSplitter gs = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, ResizeDirection = GridResizeDirection.Rows, ResizeBehavior = GridResizeBehavior.PreviousAndNext, Background = Brushes.Transparent };
                Grid.SetRow(gs, anzahl);
                gs.DragCompleted += Zeile_DragCompleted;
                bereich.Children.Add(gs);
            }
            bereich.RowDefinitions.Add(new RowDefinition { Height = anteil ? new GridLength(Math.Max(1, item.ElementHeight), GridUnitType.Star) : GridLength.Auto });
        }

        /// <summary>
        /// Setzt das Element in die zuletzt angefügte Zeile seines Bereichs.
        /// </summary>
        public void AddElement(MibelixDockItemBase item)
        {
            Grid bereich = Bereich(item);
            Grid.SetRow(item, bereich.RowDefinitions.Count - 1);
            bereich.Children.Add(item);
            item.Refresh();

            item.StateChanged -= Item_StateChanged;
            item.MenuClick -= Item_MenuClick;
            item.MenuOpen -= Item_MenuOpen;
            if (!IsPreview)
            {
                item.StateChanged += Item_StateChanged;
                item.MenuClick += Item_MenuClick;
                item.MenuOpen += Item_MenuOpen;
            }
            SetzeBereiche();
        }

        /// <summary>
        /// Schreibt Lage, Höhe und Zustand des Elements in seine Dockleiste.
        /// </summary>
        protected void SpeichereItem(MibelixDockItemBase item)
        {
            if (DoNotSave || IsPreview) return;
            DockBar db = MibelixOption.Serializer.DockBar(Key, item.Key);
            if (db == null) return;
            db.Pos = item.Pos;
            db.Align = (int)item.Align;
            db.State = (int)item.State;
            db.Height = item.ElementHeight;
        }

        private static void SetItem(MibelixDockItemBase item, DockBar db)
        {
            item.Pos = db.Pos;
            item.Align = (DockAlign)db.Align;
            item.State = (DockState)db.State;
            item.ElementHeight = db.Height;
            item.CanResize = db.CanResize;
            item.CanClose = db.CanClose;
            item.CanMinimize = db.CanMinimize;
            item.ShowOption = db.ShowOption;
        }

        private void LeseBreiten()
        {
            BreiteColumn1 = MibelixOption.Setting.StartBreiteLinks;
            BreiteColumn2 = MibelixOption.Setting.StartBreiteColumn2;
        }

        private double[] SpaltenAnteile(int anzahl)
        {
            if (anzahl == 2 && BreiteColumn1 > 0 && BreiteColumn1 < 100)
                return new double[] { BreiteColumn1, 100 - BreiteColumn1 };
            if (anzahl == 3 && BreiteColumn1 > 0 && BreiteColumn2 > 0 && BreiteColumn1 + BreiteColumn2 < 150)
                return new double[] { BreiteColumn1, BreiteColumn2, 150 - BreiteColumn1 - BreiteColumn2 };
            return Enumerable.Repeat(1.0, anzahl).ToArray();
        }

        private Grid NeuerBereich(int zeile, int spalte, int breite)
        {
            Grid bereich = new Grid();
            Grid.SetRow(bereich, zeile);
            Grid.SetColumn(bereich, spalte);
            Grid.SetColumnSpan(bereich, breite);
            mDock.Children.Add(bereich);
            return bereich;
        }

        private Grid Bereich(MibelixDockItemBase item)
        {
            switch (item.Align)
            {
                case DockAlign.Top: return mTop;
                case DockAlign.Bottom: return mBottom;
                case DockAlign.Left: return mSpalten[0];
                case DockAlign.Right: return mSpalten[Math.Min(1, mSpalten.Length - 1)];
                default: return mSpalten[mSpalten.Length - 1];
            }
        }

        /// <summary>
        /// Die Zeilen oben, Mitte, unten bekommen die Summe der Anteile ihrer Elemente (die Mitte
        /// die größte Spalte); ein Bereich ohne Anteile ist so hoch wie sein Inhalt.
        /// </summary>
        private void SetzeBereiche()
        {
            mDock.RowDefinitions[0].Height = Hoehe(Summe(mTop));
            mDock.RowDefinitions[1].Height = Hoehe(mSpalten.Length == 0 ? 0 : mSpalten.Max(sp => Summe(sp)));
            mDock.RowDefinitions[2].Height = Hoehe(Summe(mBottom));
        }

        private static double Summe(Grid bereich)
        {
            return bereich.RowDefinitions.Where(r => r.Height.IsStar).Sum(r => r.Height.Value);
        }

        private static GridLength Hoehe(double summe)
        {
            return summe > 0 ? new GridLength(summe, GridUnitType.Star) : GridLength.Auto;
        }

        private void Item_StateChanged(MibelixDockItemBase item)
        {
            CreateGrid();
            foreach (MibelixDockItem el in Items) SpeichereItem(el);
        }

        private void Item_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuClick != null) MenuClick(ItemKey, MenuKey);
        }

        private void Item_MenuOpen(string key, ref ContextMenu conMenu)
        {
            if (MenuOpen != null) MenuOpen(key, ref conMenu);
        }

        /// <summary>
        /// Die neuen Spaltenbreiten werden die Anteile BreiteColumn1/2, damit ein Neuaufbau sie
        /// behält.
        /// </summary>
        private void Spalte_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            double[] breiten = mDock.ColumnDefinitions.Where((c, n) => n % 2 == 0).Select(c => c.ActualWidth).ToArray();
            double summe = breiten.Sum();
            if (summe > 0)
            {
                if (breiten.Length == 2) BreiteColumn1 = (int)(100 * breiten[0] / summe);
                if (breiten.Length == 3)
                {
                    BreiteColumn1 = (int)(150 * breiten[0] / summe);
                    BreiteColumn2 = (int)(150 * breiten[1] / summe);
                }
            }
            int i = (int)((GridSplitter)sender).Tag;
            Grid spalte = i == 1 ? mSpalten[0] : mSpalten[mSpalten.Length - 1];
            MibelixDockItemBase item = spalte.Children.OfType<MibelixDockItemBase>().FirstOrDefault();
            if (Resize != null) Resize(item);
        }

        /// <summary>
        /// Die neuen Höhen des Bereichs werden Anteile; damit ein Zug fein genug ankommt, werden
        /// alle Anteile so vergrößert, dass der Bereich mindestens 100 Teile hat. Die Fläche wird
        /// danach neu aufgebaut.
        /// </summary>
        private void Zeile_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            GridSplitter gs = (GridSplitter)sender;
            Grid bereich = (Grid)gs.Parent;
            List<MibelixDockItemBase> liste = bereich.Children.OfType<MibelixDockItemBase>().Where(el => bereich.RowDefinitions[Grid.GetRow(el)].Height.IsStar).ToList();
            double ist = liste.Sum(el => bereich.RowDefinitions[Grid.GetRow(el)].ActualHeight);
            if (ist <= 0) return;

            int summe = liste.Sum(el => Math.Max(1, el.ElementHeight));
            int faktor = summe < 100 ? (int)Math.Ceiling(100.0 / summe) : 1;
            foreach (MibelixDockItem item in Items) item.ElementHeight = Math.Max(1, item.ElementHeight) * faktor;
            summe *= faktor;
            foreach (MibelixDockItemBase el in liste)
            {
                el.ElementHeight = Math.Max(1, (int)Math.Round(bereich.RowDefinitions[Grid.GetRow(el)].ActualHeight / ist * summe));
            }
            MibelixDockItemBase oben = liste.LastOrDefault(el => Grid.GetRow(el) < Grid.GetRow(gs));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateGrid();
                foreach (MibelixDockItem item in Items) SpeichereItem(item);
                if (Resize != null) Resize(oben);
            }));
        }
    }
}
