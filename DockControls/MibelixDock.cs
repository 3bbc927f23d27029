using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Dockfläche des Hauptfensters oder einer Seite. Init verteilt die Steuerelemente eines Panels
    /// der Reihe nach auf die gespeicherten Dockleisten der Seite Key (ohne Key: der Name der
    /// Dockfläche). Gibt es für die Seite keine, bekommt jedes Steuerelement eine eigene Leiste
    /// oben, mit seinem Namen als Schlüssel.
    /// </summary>
    public class MibelixDock : MibelixStartBase
    {
        private const int HOEHE = 10;

        public MibelixDock()
        {
            Key = "";
        }

        public void Init(Panel sp)
        {
            if (String.IsNullOrEmpty(Key)) Key = Name;
            if (mDock == null) mDock = new Grid();
            LoadLayout(false);
            if (Items.Count == 0 && sp != null && sp.Children.Count > 0)
            {
                NeueDockPage(sp);
                LoadLayout(false);
            }
            SaveControls(sp);
            AddControlsToItems();
            Content = mDock;
            CreateGrid();
            LoadFinished = true;
        }

        public MibelixDockItem ItemByKey(string key)
        {
            return Items.FirstOrDefault(el => el.Key == key);
        }

        /// <summary>
        /// Schreibt alle Elemente in ihre Dockleisten (nicht mit DoNotSave).
        /// </summary>
        public void SaveLayout()
        {
            foreach (MibelixDockItem item in Items) SpeichereItem(item);
        }

        /// <summary>
        /// Übernimmt die Höhen aus den Dockleisten (nach einem Benutzerwechsel die des neuen
        /// Benutzers) und baut die Fläche neu auf.
        /// </summary>
        public void ReLoadHeight()
        {
            foreach (DockBar db in MibelixOption.Serializer.DockBars(Key) ?? new System.Collections.Generic.List<DockBar>())
            {
                MibelixDockItem item = ItemByKey(db.Key);
                if (item != null) item.ElementHeight = db.Height;
            }
            CreateGrid();
        }

        private void NeueDockPage(Panel sp)
        {
            DockPage p = new DockPage { Key = Key };
            int pos = 0;
            foreach (FrameworkElement el in sp.Children)
            {
                pos++;
                string key = String.IsNullOrEmpty(el.Name) ? "Element" + pos.ToString() : el.Name;
                p.PageDockBars.Add(new DockBar { Key = key, Pos = pos, Align = (int)DockAlign.Top, State = (int)DockState.Open, Height = HOEHE, CanClose = false, CanMinimize = false });
            }
            MibelixOption.Serializer.CurUser.DockBars.Add(p);
        }
    }
}
