using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Wie eine Optionendatei gelesen wird: die eigene des angemeldeten Benutzers, die gemeinsame
    /// aller Benutzer, oder die eines anderen Benutzers (z.B. für die Datensicherung).
    /// </summary>
    public enum eSerializeModus
    {
        CurUser,
        AllUsers,
        ReadFile
    }

    /// <summary>
    /// Inhalt der Optionendatei eines Benutzers (*.aop9): Einstellungen, Docklayouts je Seite,
    /// Spalten der Tabellen und Fensterpositionen.
    /// </summary>
    public class CurrentUser
    {
        public Options Option = new Options();
        public List<DockPage> DockBars = new List<DockPage>();
        public GridSettings Grid = new GridSettings();
        public List<Form> Windows = new List<Form>();

        public DockPage GetDockPage(string sPage)
        {
            return DockBars.FirstOrDefault(p => p.Key == sPage);
        }

        /// <summary>
        /// Null, wenn die Seite nicht gespeichert ist.
        /// </summary>
        public List<DockBar> PageDockBars(string sPage)
        {
            DockPage p = GetDockPage(sPage);
            return p == null ? null : p.PageDockBars;
        }

        public DockBar DockBar(string sPage, string sDockBar)
        {
            DockPage p = GetDockPage(sPage);
            return p == null ? null : p.GetDockBar(sPage, sDockBar);
        }

        /// <summary>
        /// Ein noch nicht gespeichertes Fenster wird angelegt, damit der Aufrufer seine Werte
        /// eintragen kann.
        /// </summary>
        public Form GetWindow(string Key)
        {
            Form f = Windows.FirstOrDefault(w => w.Key == Key);
            if (f == null)
            {
                f = new Form();
                f.Key = Key;
                Windows.Add(f);
            }
            return f;
        }
    }

    /// <summary>
    /// Die Dockleisten einer Seite.
    /// </summary>
    public class DockPage
    {
        public string Key = "";
        public List<DockBar> PageDockBars = new List<DockBar>();

        public DockBar GetDockBar(string sPage, string sDockBar)
        {
            return PageDockBars.FirstOrDefault(b => b.Key == sDockBar);
        }
    }

    /// <summary>
    /// Lage und Zustand einer Dockleiste; Align und State sind die Zahlwerte von DockAlign und
    /// DockState.
    /// </summary>
    public class DockBar
    {
        public string Key = "";
        public string Titel = "";
        public int Pos;
        public int Align;
        public int State;
        public int Height;
        public bool CanResize = true;
        public bool CanClose = true;
        public bool CanMinimize = true;
        public bool ShowOption;
    }

    public class GridSettings
    {
        public List<GridTable> Tables = new List<GridTable>();

        public GridTable Table(string sKey)
        {
            return Tables.FirstOrDefault(t => t.Key == sKey);
        }
    }

    /// <summary>
    /// Die gespeicherte Spalteneinstellung einer Tabelle: Spalten, Sortierspalte und -richtung
    /// ("Ascending"/"Descending", leer oder "None" ohne Sortierung), und ob die letzte
    /// sichtbare Spalte die Restbreite bekommt.
    /// </summary>
    public class GridTable
    {
        public string Key = "";
        public string SortCol = "";
        public string SortDirection = "";
        public bool ExtendLastCol;
        public List<GridColumn> Columns = new List<GridColumn>();
    }

    /// <summary>
    /// Eine gespeicherte Spalte. Flag und Type sind Bitfelder (ColumnFlags, ColumnTypes im
    /// Grid), Align 0 links, 1 rechts, 2 zentriert; Binding der Feldname der Zeile. Die
    /// Breitenart steht als Zahl in Unit, damit die Optionendatei ohne WPF lesbar bleibt;
    /// WidthUnit (GridColumn.WPF.cs) gibt sie als DataGridLengthUnitType.
    /// </summary>
    public partial class GridColumn
    {
        public string Name = "";
        public string Binding = "";
        public int Index;
        public double Width = 100;
        public int Unit;
        public int Flag;
        public int Type;
        public int Align;
        /// <summary>
        /// Breite im Druck in Prozent der Seitenbreite; 0 nicht gedruckt, negativ noch nicht
        /// gewählt (dann wird gedruckt, was sichtbar ist).
        /// </summary>
        public int DruckWidth = -1;
    }

    /// <summary>
    /// Ein gespeichertes Fenster.
    /// </summary>
    public class Form
    {
        public string Key = "";
    }
}
