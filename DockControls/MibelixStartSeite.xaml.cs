/*
 * Start page of the overview that hosts dock items in the grdDock grid, built on MibelixStartBase.
 * Init loads the saved layout, takes over the given controls, attaches them to items and builds
 * the grid, in that order. When a docked item is resized, the new column proportions are written
 * back to the settings. Anpassen runs a customization dialog and rebuilds on confirm, and
 * SaveAsEigeneVorlage copies the current arrangement and column settings into the user's own
 * template section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Mibelix.Syleno.Serialize;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.DockControls
{
    public partial class MibelixStartSeite : MibelixStartBase
    {

        public MibelixStartSeite()
        {
            // A failure while loading the XAML is shown in a message box titled "Konstruktor"
            // instead of leaving the constructor, so the control can end up partly built.
            try
            {
                InitializeComponent();
                // Every method below works through mDock, so it is assigned right after the XAML
                // loads.
                mDock = grdDock;
                Resize += MibelixStartSeite_Resize;
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message, "Konstruktor");
            }
        }

        private void MibelixStartSeite_Resize(MibelixDockItemBase item)
        {
            // With three columns, columns 0 and 2 are compared and a left item's share is stored
            // as a percentage. Example: widths 300 and 700 give 0.3, so StartBreiteLinks becomes
            // 30.
            if (item != null && mDock.ColumnDefinitions .Count == 3)
            {
                if (item.Align == DockAlign.Left)
                {
                    // 3. Spalte für rechts
                    double width = mDock.ColumnDefinitions[0].ActualWidth / (mDock.ColumnDefinitions[0].ActualWidth + mDock.ColumnDefinitions[2].ActualWidth);
                    int breite = (int)(100 * width);
                    MibelixOption .Setting.StartBreiteLinks = breite ;
                }

            }
            else if (item != null && mDock.ColumnDefinitions.Count == 5)  // Übersicht Grid 2 
            {
                // With five columns, columns 0, 2 and 4 are compared and the first two shares are
                // stored on a scale of 150, not 100. Example: widths 300, 300 and 400 give 0.3
                // each, so both settings become 45. Items with other alignments leave the settings
                // unchanged.
                if (item.Align == DockAlign.Column3  ||  item.Align == DockAlign.Left)
                {
                    double div = (mDock.ColumnDefinitions[0].ActualWidth + mDock.ColumnDefinitions[2].ActualWidth + mDock.ColumnDefinitions[4].ActualWidth);
                    double width1 = mDock.ColumnDefinitions[0].ActualWidth / div;
                    double width2 = mDock.ColumnDefinitions[2].ActualWidth / div;

                    int breite1 = (int)(150 * width1);
                    int breite2 = (int)(150 * width2);

                    MibelixOption.Setting.StartBreiteLinks = breite1;
                    MibelixOption.Setting.StartBreiteColumn2 = breite2;

                }
            }
        }


        public void Init(StackPanel sp)
        {
            // The layout is loaded before controls are attached, and LoadFinished is set only
            // after the grid exists.
            LoadLayout(true);
            SaveControls(sp);
            AddControlsToItems();
            CreateGrid();
            this.LoadFinished = true;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the dock grid the same size as this control.
            mDock.Width = e.NewSize.Width;
            mDock.Height= e.NewSize.Height ;
        }

        public bool Anpassen(MibelixKonten konten, Connection db)
        {
            // Modal; the layout is reloaded and the grid rebuilt only when the dialog reports
            // true, and that result is returned to the caller.
            frmStartAnpassen frm = new frmStartAnpassen (konten,  db, this.ActualWidth, this.ActualHeight);
            frm.ShowDialog();

            if (frm.Result == true)
            {
                ReLoadLayout(true);
                CreateGrid();
            }

            return frm.Result; 
        }

        /// <summary>
        /// Aktuelle View wird als eigene Vorlage gespeichert
        /// </summary>
        public void SaveAsEigeneVorlage()
        {
            int pos=0;
            // Items are ordered by alignment, then position, and numbered 1, 2, 3 and so on across
            // all alignments, so each saved Pos is unique over the whole page. Example: two items
            // in the first alignment at Pos 5 and 2 get 1 and 2 (Pos 2 first), and an item in the
            // next alignment gets 3.
            var items = from el in Items orderby el.Align, el.Pos select el;

            List<DockBar> eigene = MibelixOption.Serializer.DockBars("UebersichtEigeneVorlage");
            if (eigene == null)
            {
                MessageBox.Show("Eigene Vorlage konnte nicht gespeichert werden: Serializer.Dockbars gibt NULL zurück.", "Eigene Vorlage"); 
                return;
            }

            // A non-empty title on the first template entry is taken to mean a template was saved
            // before, so the user is asked before overwriting it.
            if (!String.IsNullOrEmpty(eigene[0].Titel))
            {
                if (MessageBox.Show("Eine eigene Vorlage wurde bereits gespeichert.\nMöchten Sie diese überschreiben?", "Eigene Vorlage", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }


            // Only template entries whose Key matches an item are updated; entries with no
            // matching item keep their old values.
            foreach (MibelixDockItem item in items)
            {
                pos++;
                foreach (DockBar el in eigene)
                {
                    if (item.Key == el.Key)
                    {
                        el.Pos = pos;
                        el.Align = (int)item.Align;
                        el.State = (int)item.State;
                        el.Height = item.ElementHeight;
                        el.Titel = item.Title;
                    }
                }

            }

            // The grid choices, converted from string to int, and both column width settings are
            // copied into the template settings as well.
            MibelixOption.Setting.StartEigeneVorlageGrid1 = MibelixProcs.StringToInt(MibelixOption.Setting.StartGrid1);
            MibelixOption.Setting.StartEigeneVorlageGrid2 = MibelixProcs.StringToInt(MibelixOption.Setting.StartGrid2);
            MibelixOption.Setting.StartEigeneVorlBreiteCol1 = MibelixOption.Setting.StartBreiteLinks;
            MibelixOption.Setting.StartEigeneVorlBreiteCol2 = MibelixOption.Setting.StartBreiteColumn2;

            MessageBox.Show("Die aktuelle Ansicht wurde als eigene Vorlage gespeichert. Sie können diese über 'Übersichtsseite anpassen' bei Bedarf wieder laden.", "Eigene Vorlage");



        }

        public bool ElementSichtbar(String key)
        {
            // Looks the element up in the Uebersicht section; a missing key shows a message and
            // counts as not visible, while any state other than Hidden counts as visible.
            Serialize.DockBar dockelement = MibelixOption.Serializer.DockBar("Uebersicht", key);
            if (dockelement == null)
            {
                MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar" );
            }
            else
            {
                DockState ds = (DockState)dockelement.State;
                if (ds != DockState.Hidden)
                {
                    return true;
                }
            }
        
            return false;
        }





    }
}
