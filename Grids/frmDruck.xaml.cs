/*
 * Lets the user choose which columns of a list go into a printout, at what width and in which
 * orientation, with a one-row preview of the record being printed. The caller passes the column
 * descriptions, sets the mode flags and one of Umsatz, Konto or Data, then shows the window. On
 * grid load, FillForm builds a checkbox per printable column and AddDruckColumns builds matching
 * grid and DataTable columns, before one Show method fills the single preview row. Checkbox clicks
 * and column drags set bDruckWidthChanged, and OK runs Save, which writes percentage print widths
 * back into the shared GridColumn objects. clsKto is a separate bindable account item.
 */
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Mibelix.Syleno.Grids
{
  public partial class frmDruck : Window
  {
    #region Felder
    /// <summary>
    /// Portrait flag; maps to cboLandscape index 0 and is read back by the caller through
    /// Hochformat.
    /// </summary>
    private bool _Hochformat        = false;
    /// <summary>
    /// Mode flags set by the caller before the window loads; FillForm and AddDruckColumns use them
    /// to filter columns.
    /// </summary>
    private bool _IsUms             = false;
    private bool _IsKonto           = false;
    private bool _IsPayPal          = false;
    private bool _IsKontoVisible    = false;
    /// <summary>
    /// Becomes the window width in grd_Loaded.
    /// </summary>
    private double _GridWidth       = 0;
    /// <summary>
    /// Display index counter; AddDruckColumns resets it to 0 and hands out consecutive indexes.
    /// </summary>
    private int mDruckPos           = 500;
    /// <summary>
    /// Stays false until grd_Loaded has set the orientation, so the selection handler ignores that
    /// first change.
    /// </summary>
    private bool mLoaded            = false;
    /// <summary>
    /// Width ratio between the orientations, e.g. a 900 px grid becomes 600 px in portrait.
    /// </summary>
    private double LandscapeFactor  = 1.5;

    /// <summary>
    /// Save writes print widths only when this is set, by a checkbox click or by a column width
    /// change.
    /// </summary>
    private bool bDruckWidthChanged = false;

    /// <summary>
    /// Holds one string column per grid column, named after its header, and at most the one preview
    /// row.
    /// </summary>
    private DataTable mDT                       = new DataTable();
    /// <summary>
    /// Shared with the caller; Save changes DruckWidth in these objects in place.
    /// </summary>
    private List<GridColumn> mSpalte            = null;
    private MibelixUmsatz _ums                      = null;
    private clsKonto _Konto                     = null;
    private DataRow _dr                         = null;

    private const double DATE_MINWIDTH         = 80;
    private const double BETRAG_MINWIDTH       = 80;
    #endregion

    #region Initialisierung
    public frmDruck()
    {
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// lColumns is iterated in grd_Loaded, so it must not be null; the parameterless constructor
    /// leaves it null.
    /// </summary>
    public frmDruck(bool Hochformat, List<GridColumn> lColumns, double GridWidth)
    {
      InitializeComponent();
      _Hochformat = Hochformat;
      mSpalte     = lColumns;
      _GridWidth  = GridWidth;
      Init();
    }

    /// <summary>
    /// FillForm runs first so mDT has its columns before a Show method fills the row. Height grows
    /// 22 px per checkbox in the first column, which holds at most 10, e.g. 8 checkboxes give 476.
    /// </summary>
    private void grd_Loaded(object sender, RoutedEventArgs e)
    {
      Width           = _GridWidth;
      WindowStartupLocation = WindowStartupLocation.CenterOwner;
      FillForm();
      // An Umsatz takes precedence over a Konto, which takes precedence over a plain DataRow.
      if (_IsUms  && _ums != null)  ShowUmsatz();
      else
      if (_IsKonto && _Konto != null)  ShowKonto();
      else
      if (_dr != null)  ShowVorschau();
      double h          = 300 + (spDruckCol1.Children.Count * 22);
      Height            = h;
      // Setting the index here happens while mLoaded is false, so portrait sizing is applied
      // directly below instead of by the selection handler.
      cboLandscape.SelectedIndex = _Hochformat ? 0 : 1;
      if (cboLandscape.SelectedIndex == 0)
      {
        grd.Width = grd.ActualWidth / LandscapeFactor;
        clsExpandableOptions.ResizeColumns(grd, "", false); // Druckbreiten an Grid anpassen
      }
      mLoaded = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Subscribed to the item generator's StatusChanged in Init; it does nothing.
    /// </summary>
    private void ItemContainerChange(object sender, EventArgs e)
    {
    }

    public bool Hochformat
    {
      get { return _Hochformat; }
    }

    /// <summary>
    /// These setters are only read in grd_Loaded and the fill methods, so they must be set before
    /// the window is shown.
    /// </summary>
    public bool IsUms
    {
      set { _IsUms = value; }
    }

    public bool IsPayPal
    {
      set { _IsPayPal = value; }
    }

    public bool IsKontoVisible
    {
      set { _IsKontoVisible = value; }
    }

    public bool IsKonto
    {
      set { _IsKonto = value; }
    }

    public MibelixUmsatz Umsatz
    {
      set { _ums = value; }
    }

    public clsKonto Konto
    {
      set { _Konto = value; }
    }

    public DataRow Data
    {
      set { _dr = value; }
    }

    /// <summary>
    /// Returns the same list passed in, so the caller sees the DruckWidth values Save wrote.
    /// </summary>
    public List<GridColumn> Spalten
    {
      get { return mSpalte; }
    }

    /// <summary>
    /// Shared by both constructors; runs after InitializeComponent because it uses grd.
    /// </summary>
    private void Init()
    {
      Owner             = Global.Owner;
      Background        = MibelixOption.Serializer.Colors.Farben.GetColor(SyleNoColors.eColors.eDlg);
      mDT               = new DataTable();
      grd.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
    }

    /// <summary>
    /// Each checkbox shows the column name and is checked when DruckWidth is positive, or, when
    /// DruckWidth is negative, when the column carries the VISIBLE flag; zero leaves it unchecked.
    /// The first 10 shown columns go to spDruckCol1, the rest to spDruckCol2.
    /// </summary>
    private void FillForm()
    {
      Thickness thi = new Thickness(0, 2, 0, 0);

      int i = 0;
      foreach (GridColumn sp in mSpalte)
      {
        if (sp.Name == "+") continue;
        if (sp.Name == "SortKey") continue;
        if (sp.Name == "Autozeit") continue;
        if (sp.Name == "RowNumber") continue;
        if (sp.Name == "RowData") continue;
        if (sp.Name == "Legende") continue;
        // The fee column is offered only in PayPal mode.
        if (sp.Name == "Gebühr")      if (!_IsPayPal) continue;
        if (sp.Name == "") continue;
        if (_IsKonto)
        {
          if (sp.Name == "Aktualisieren") continue;
          if (sp.Name == "Aktionen") continue;
        }
        if (_IsUms)
        {
          // In Umsatz mode Konto never gets a checkbox, even when AddDruckColumns adds its grid
          // column.
          if (sp.Name == "Konto") continue;
        }

        MibelixCheckBox chk       = new MibelixCheckBox();
        chk.Content           = sp.Name;
        // Element names take no spaces, dots or dashes, so the text is encoded; GetChkName
        // reverses it in Save, e.g. "Performanz (%)" becomes "PerformanzXXXQQQVVV".
        chk.Name              = SetChkName(sp.Name);        // für die Zuordnung
        chk.Margin            = thi;
        if (sp.DruckWidth < 0)
        {
          if ((sp.Flag & ColumnFlags.VISIBLE) == ColumnFlags.VISIBLE) chk.IsChecked = true;
        }
        else
        if (sp.DruckWidth > 0)
          chk.IsChecked       = true;

        chk.Click            += new RoutedEventHandler(chkDruckOnClick);
        if (i < 10) 
          spDruckCol1.Children.Add(chk);
        else
          spDruckCol2.Children.Add(chk);
        i++;
      }
      AddDruckColumns();
    }

    private string GetChkName(string sName)
    { //für die Anzeige im Druckfenster
      // Reverses SetChkName. The three fixed names are mapped whole; "QQQVVV" is replaced before
      // "VVV" so "(%)" is not turned into "QQQ%".
      if (sName == "SummeJahrEUR") return "Summe/Jahr (EUR)";
      else
      if (sName == "BetragBrutto") return "Betrag (Brutto)";
      else
      if (sName == "SaldoEUR")     return "Saldo(EUR)";
      else
      {
        sName = sName.Replace("XXX", " ");
        sName = sName.Replace("YYY", ".");
        sName = sName.Replace("ZZZ", "-");
        sName = sName.Replace("QQQVVV", "(%)");
        sName = sName.Replace("VVV", "%");
        return sName;
      }
    }

    /// <summary>
    /// Spaces are replaced before "(%)", and "(%)" before a lone "%", so "Performanz (%)" encodes
    /// to "PerformanzXXXQQQVVV" and decodes back exactly.
    /// </summary>
    private string SetChkName(string sName)
    {
      if (sName == "Summe/Jahr (EUR)") return "SummeJahrEUR";
      else
      if (sName == "Betrag (Brutto)") return "BetragBrutto";
      else
      if (sName == "Saldo(EUR)")     return "SaldoEUR";
      else
      {
        sName = sName.Replace(" ", "XXX");
        sName = sName.Replace(".", "YYY");
        sName = sName.Replace("-", "ZZZ");
        sName = sName.Replace("(%)", "QQQVVV");
        sName = sName.Replace("%",    "VVV");
        return sName;
      }
    }

    /// <summary>
    /// Toggles the grid column whose header matches the checkbox, then moves that column's
    /// DruckWidth percentage onto the visible columns in steps of one percent of the grid width. A
    /// hidden column makes the others grow, a shown one makes them shrink. Example: grid 800 px,
    /// step 8 px, DruckWidth 12, five visible columns: two passes widen each by 8 (i=10), the third
    /// pass widens two more and returns at i=12, 96 px in all.
    /// </summary>
    private void chkDruckOnClick(object sender, EventArgs e)
    {
      CheckBox chk = sender as CheckBox;
      bDruckWidthChanged = true;
      string col    = "";
      bool bShrink  =   true;
      foreach (DataGridTextColumn dc in grd.Columns)
      {
        if (chk.Content == dc.Header)
        {
          dc.Visibility = (chk.IsChecked.Value) ? Visibility.Visible : Visibility.Collapsed;
          col           = dc.Header.ToString();
          bShrink       = dc.Visibility == Visibility.Collapsed;
          break;
        }
      }

      // Stays 0 when no column matches or its DruckWidth is 0, and then the loop below does not
      // run.
      int iDWidth = 0;
      foreach (GridColumn c2 in mSpalte)
      {
        if (c2.Name == col)
        {
          iDWidth = c2.DruckWidth;
          break;
        }
      }

      double one = grd.ActualWidth / 100;
      double aw  = 0;
      int i = 0;
      while (i < iDWidth)
      {
        aw = 0;
        bool bVisible = false;
        foreach (DataGridTextColumn gc in grd.Columns)
        {
          if (gc.Visibility == Visibility.Visible)
          {
            bVisible = true;
            if (bShrink)
              gc.Width = gc.ActualWidth + one;
            else
              gc.Width = gc.ActualWidth - one;
            i++;
            aw += gc.ActualWidth;
          }
          if (i == iDWidth) return;
          // While widening, stops once the visible columns exceed the grid width and takes back
          // the last step.
          if (aw > grd.ActualWidth && bShrink) { gc.Width = gc.ActualWidth - one; return; }
        }
        // Without any visible column i never grows, so this return ends the loop.
        if (!bVisible) return;
      }
   }

    #region DataGrids

    /// <summary>
    /// Spaltenüberschriften hinzufügen
    /// </summary>
    private void AddDruckColumns()
    {
      // Uses the same filter as FillForm so grid columns match the checkboxes, with two
      // differences: in PayPal mode Gebühr is added collapsed whatever its DruckWidth, and in
      // Umsatz mode Konto is added only when IsKontoVisible is set.
      List<GridColumn> cols = mSpalte;
      mDruckPos             = 0;
      clsExpandableOptions.Clear(grd);
      bool bChecked         = false;
      Thickness thi         = new Thickness(0, 2, 0, 0);

      foreach (GridColumn sp in cols)
      {
        if (sp.Name == "+") continue;
        if (sp.Name == "SortKey") continue;
        if (sp.Name == "Autozeit") continue;
        if (sp.Name == "RowNumber") continue; 
        if (sp.Name == "RowData") continue;
        if (sp.Name == "Legende") continue;
        if (sp.Name == "Gebühr")
        {
          if (_IsPayPal)
          {
            AddColumn(grd, sp, false, mDruckPos++);
            continue;
          }
        }
        if (sp.Name == "") continue;
        if (_IsKonto)
        {
          if (sp.Name == "Aktualisieren") continue;
          if (sp.Name == "Aktionen") continue;
        }
        if (_IsUms)
        {
          if (sp.Name == "Konto")
          {
            if (!_IsKontoVisible)
              continue;
          }
         }

        // Same rule as the checkbox state in FillForm: negative uses the VISIBLE flag, positive
        // shows, zero hides.
        if (sp.DruckWidth < 0)
          bChecked = (sp.Flag & ColumnFlags.VISIBLE) == ColumnFlags.VISIBLE;
        else if (sp.DruckWidth > 0)
          bChecked = true;
        else
          bChecked = false;

        AddColumn(grd, sp, bChecked, mDruckPos++);        // false = nicht angezeigt
      }
      clsExpandableOptions.ResizeLastColumn(grd);
    }

    /// <summary>
    /// Spalte zum DataGrid hinzufügen
    /// </summary>
    /// <param name="grd"></param>
    /// <param name="asp"></param>
    public void AddColumn(MibelixDataGridBase grd, GridColumn asp, bool chk, int pos)
    {
      DataGridTextColumn textColumn = new DataGridTextColumn();
      Binding textBinding           = null;

      textColumn.Header     = asp.Name;
      textColumn.DisplayIndex = pos;
      textColumn.Visibility = (chk) ? Visibility.Visible : Visibility.Collapsed;
      double e = 1;
      if (asp.DruckWidth <=0) 
      {
        if (asp.WidthUnit == DataGridLengthUnitType.Star)
        {
          textColumn.Width = new DataGridLength(asp.Width, asp.WidthUnit);
        }
        else
        {
          textColumn.Width = new DataGridLength(asp.Width * e,  asp.WidthUnit);
        }
      }
      else
        textColumn.Width    = new DataGridLength((asp.DruckWidth * grd.ActualWidth / 100), DataGridLengthUnitType.Pixel);

      switch (textColumn.Header)
      {
        case "Betrag":
        case "Betrag (Brutto)":
        case "Betrag EUR":
        case "Saldo":
        case "Haben":
        case "Soll":
        case "Summe":
        case "Summe/Jahr (EUR)":
        case "Kurspreis":
        case "Kaufkurs":
        case "Kaufwert":
        case "Performanz (%)":
        case "Differenz absolut":
        case "Differenz in %":
        case "Mwst":
          textColumn.MinWidth       = BETRAG_MINWIDTH;
          textColumn.HeaderStyle    = MibelixStyles.DataGridHeaderStyle(grd, 1, true);
          textColumn.ElementStyle   = MibelixStyles.StandardDataGridCellStyle(grd, 1);
          textBinding               = new Binding(asp.Name);
          textColumn.Binding        = textBinding;
          break;
        case "Buchungsdatum":
        case "Wertstellungsdatum":
        case "Kaufdatum":
        case "Kursdatum":
        case "Ausführungs-Datum":
        case "Datum":
        case "Stand":
        case "Uhrzeit":
        case "Skontodatum":
        case "Fällig am":
        case "Nächste":
        case "Letztmals":
        case "Erstellt am":
        case "Erstmalig":
        case "Letztmalig":
        case "Buchung":
        case "Wert":
          textColumn.MinWidth       = DATE_MINWIDTH;
          textBinding               = new Binding(asp.Name);
          textColumn.Binding        = textBinding;
          textColumn.ElementStyle   = MibelixStyles.StandardDataGridCellStyle(grd, 0);
          break;
        default:
          textBinding               = new Binding(asp.Name);
          textColumn.Binding        = textBinding;
          textColumn.ElementStyle   = MibelixStyles.StandardDataGridCellStyle(grd, 0);
          break;
      }
      mDT.Columns.Add(textColumn.Header.ToString(), typeof(String));
      grd.Columns.Add(textColumn);
    }

    /// <summary>
    /// Passt DataGrid-Spalten so an, dass es keinen leeren Bereich im Grid gibt
    /// </summary>
    /// <param name="grd"></param>
    public void ResizeColumns(MibelixDataGridBase grd, string name = "", bool IsChecked = false)
    {
      int i = 0;
      double aw = 0;
      if (!string.IsNullOrEmpty(name))
      {
        foreach (DataGridTextColumn gc in grd.Columns)
        {
          if (gc.Visibility == Visibility.Visible)
          {
            i++;
            if (gc.Header.ToString() == name)
            {
              aw = gc.Width.Value;
            }
          }
          else if (gc.Header.ToString() == name)
          {
            aw = gc.Width.Value;
          }
        }

        double diff = aw / i;

        if (IsChecked)
          diff = 0 - diff;

        foreach (DataGridTextColumn gc in grd.Columns)
        {
          if (gc.Visibility == Visibility.Visible)
          {
            if (gc.Width.UnitType == DataGridLengthUnitType.Pixel)
              gc.Width = new DataGridLength(gc.Width.Value + diff);
            else
            {
            }
          }
        }
      }
      ResizeLastColumn(grd);
    }

    /// <summary>
    /// Größe der letzen Spalte auf * setzen
    /// </summary>
    /// <param name="grd"></param>
    public void ResizeLastColumn(MibelixDataGridBase grd)
    {
      for (int i = grd.Columns.Count - 1; i > -1; i--)
      {
        if (grd.Columns[i].Visibility == Visibility.Visible)
        {
          grd.Columns[i].Width = new DataGridLength(grd.Columns[i].Width.Value, DataGridLengthUnitType.Star);
          return;
        }
      }
    }

    #endregion
    #endregion

    #region ToolBar

    #region Druckfenster Button

    /// <summary>
    /// Closes without Save and without setting DialogResult, so ShowDialog returns false.
    /// </summary>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Save runs before DialogResult so the caller reads updated widths from Spalten.
    /// </summary>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      Save();
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Esc cancels and Return confirms; with Ctrl held, S confirms and A cancels. Runs on key
    /// release.
    /// </summary>
    private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
        btnClose_Click(null, null);
      else
      if (e.Key == Key.Return)
        btnOK_Click(null, null);

      if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
      {
        if (e.Key == Key.S)
          btnOK_Click(null, null);
        else if ( e.Key == Key.A)
          btnClose_Click(null, null);
      }
    }

    /// <summary>
    /// "ok" saves and confirms; any other key only closes.
    /// </summary>
    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":
          Save();
          DialogResult = true;
          break;
        case "cancel":
          break;
      }
      Close();
    }
    #endregion

    /// <summary>
    /// Only runs when widths or checkboxes changed. Each checkbox name is decoded to its column
    /// name; checked columns get their measured width percentage from the grid, unchecked ones get
    /// 0. Columns without a checkbox keep their DruckWidth. When the checked widths do not sum to
    /// 100, e.g. 30+30+35=95 over three columns, the sum and count go to DruckWidthsAnpassen.
    /// </summary>
    private void Save()
    {
      int iCount = 0;
      int iDW    = 0;
      if (bDruckWidthChanged)
      {
        foreach (MibelixCheckBox chk in spDruckCol1.Children)
        {
          foreach (GridColumn c1 in mSpalte)
          {
            if (c1.Name == GetChkName(chk.Name))    // DB-Name
            {
              if (chk.IsChecked.Value)
              {
                c1.DruckWidth = clsExpandableOptions.GetDruckWidth(c1.Name, grd);
                  iCount++;
                  iDW += c1.DruckWidth;
                }
              else
                c1.DruckWidth = 0;
              break;
            }
          }
        }
        foreach (MibelixCheckBox chk in spDruckCol2.Children)
        {
          foreach (GridColumn c2 in mSpalte)
          {
            if (c2.Name == GetChkName(chk.Name))   // DB-Name
            {
              if (chk.IsChecked.Value)
              {
                c2.DruckWidth = clsExpandableOptions.GetDruckWidth(c2.Name, grd);
                iCount++;
                iDW += c2.DruckWidth;
              }
              else
                c2.DruckWidth = 0;
              break;
            }
          }
        }
        if (iCount > 0)
        {
          if (iDW != 100)
            clsExpandableOptions.DruckWidthsAnpassen(iDW, iCount, mSpalte);
        }
      }
    }
    #endregion

    /// <summary>
    /// Scales from the current width, so switching portrait then landscape gives 900→600→900. The
    /// handler returns early while grd_Loaded sets the initial index.
    /// </summary>
    private void cboLandscape_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!mLoaded)
        return;
      if (cboLandscape.SelectedIndex == 0)  // Hochformat
      {
        grd.Width   = grd.ActualWidth / LandscapeFactor;
        _Hochformat = true;
      }
      else
      {
        grd.Width   = grd.ActualWidth * LandscapeFactor;
        _Hochformat = false;
      }
      clsExpandableOptions.ResizeColumns(grd, "", false);
    }

    /// <summary>
    /// Hooks every column's ActualWidth on mouse down, so dragging a column border marks the print
    /// widths as changed.
    /// </summary>
    private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var desc = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
      foreach (DataGridColumn dgc in grd.Columns)
      {
        desc.AddValueChanged(dgc, ColumnWidthPropertyChanged);
      }

    }

    private void ColumnWidthPropertyChanged(object sender, EventArgs e)
    {
      bDruckWidthChanged = true;
    }

    #region show data

    #region Umsatzdetails
    /// <summary>
    /// Fills one row from the Umsatz, writing only the columns present in mDT. Soll is set only for
    /// a negative Betrag and Haben only for a positive one, so a zero Betrag leaves both empty.
    /// </summary>
    private void ShowUmsatz()
    {
      mDT.Rows.Add(mDT.NewRow());
      foreach (DataColumn dc in mDT.Columns)
      {
        switch (dc.ColumnName)
        {
          case "Konto":
            mDT.Rows[0][dc.Ordinal]             = _ums.KontoID;
            break;
          case "Buchung":
            mDT.Rows[0][dc.Ordinal]             = MibelixProcs.ConvHbci2DateString(_ums.Buchungsdatum);
            break;
          case "Wert":
            mDT.Rows[0][dc.Ordinal]             = MibelixProcs.ConvHbci2DateString(_ums.Wertstellungsdatum);
            break;
          case "Kategorie":
            mDT.Rows[0][dc.Ordinal]             = _ums.KatName;
            break;
          case "Name":
            mDT.Rows[0][dc.Ordinal]             = _ums.Name;
            break;
          case "Verwendungszweck":
            mDT.Rows[0][dc.Ordinal]             = _ums.Verwendungszweck;
            break;
          case "Notiz":
            mDT.Rows[0][dc.Ordinal]             = _ums.Notiz;
            break;
          case "Saldo":
            mDT.Rows[0][dc.Ordinal]             = MibelixProcs.FormatBetragOut(_ums.Saldo);
            break;
          case "Betrag":
            mDT.Rows[0][dc.Ordinal]             = MibelixProcs.FormatBetragOut(_ums.Betrag);
            break;
          case "Soll":
            if (_ums.Betrag < 0)
              mDT.Rows[0][dc.Ordinal]             = MibelixProcs.FormatBetragOut(_ums.Soll);
            break;
          case "Haben":
            if (_ums.Betrag > 0)
              mDT.Rows[0][dc.Ordinal]             = MibelixProcs.FormatBetragOut(_ums.Haben);
            break;
          case "Währung":
            mDT.Rows[0][dc.Ordinal]             = _ums.Währung;
            break;
          case "Buchungstext":
            mDT.Rows[0][dc.Ordinal]             = _ums.Buchungstext;
            break;
          case "IBAN":
            mDT.Rows[0][dc.Ordinal]             = _ums.Kontonummer;
            break;
          case "BIC":
            mDT.Rows[0][dc.Ordinal]             = _ums.BLZ_Konto;
            break;
          case "Primanota":
            mDT.Rows[0][dc.Ordinal]             = _ums.Primanota;
            break;
          case "EndToEndID":
            mDT.Rows[0][dc.Ordinal]             = _ums.EndToEndID;
            break;
          case "Kostenstelle":
            mDT.Rows[0][dc.Ordinal]             = _ums.Kostenstelle;
            break;
          case "Steuer":
            mDT.Rows[0][dc.Ordinal]             = _ums.Steuer;
            break;
        }
      }
      grd.ItemsSource                           = mDT.DefaultView;
      grd.Items.Refresh();
    }
    #endregion

    #region Kontodetails
    /// <summary>
    /// Same single-row pattern as ShowUmsatz, with only four account fields.
    /// </summary>
    private void ShowKonto()
    {
      mDT.Rows.Add(mDT.NewRow());
      foreach (DataColumn dc in mDT.Columns)
      {
        switch (dc.ColumnName)
        {
          case "Konto":     mDT.Rows[0][dc.Ordinal] = _Konto.Kontoname;                           break;
          case "Stand":     mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvHbci2DateString(_Konto.Stand); break;
          case "Uhrzeit":   mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvTime2String(_Konto.Uhrzeit);   break;
          case "Saldo":     mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_Konto.Saldo);     break;
        }
      }
      grd.ItemsSource = mDT.DefaultView;
      grd.Items.Refresh();
    }
    #endregion

    #region Vorschau
    /// <summary>
    /// Copies values from _dr into the mDT column with the same name, formatting amounts and dates
    /// by the same header groups AddColumn uses; other values are copied unchanged.
    /// </summary>
    private void ShowVorschau()
    {
      //da ist immer nur ein einziger Datensatz
      mDT.Rows.Add(mDT.NewRow());
      foreach (DataColumn dc in _dr.Table.Columns)
      {
        foreach (DataColumn dt in mDT.Columns)
        {
          if (dt.ColumnName == dc.ColumnName)  // wegen DB-Name
          {
            switch (dt.ColumnName)
            {
              case "Betrag":
              case "Betrag (Brutto)":
              case "Betrag EUR":
              case "Saldo":
              case "Haben":
              case "Soll":
              case "Summe":
              case "Summe/Jahr (EUR)":
              case "Kurspreis":
              case "Kaufkurs":
              case "Kaufwert":
              case "Performanz (%)":
              case "Differenz absolut":
              case "Differenz in %":
              case "Mwst":
                mDT.Rows[0][dt.Ordinal]                 = MibelixProcs.FormatBetragOut(_dr[dc.Ordinal].ToString());
                break;
              case "Buchungsdatum":
              case "Wertstellungsdatum":
              case "Kaufdatum":
              case "Kursdatum":
              case "Ausführungs-Datum":
              case "Datum":
              case "Stand":
              case "Uhrzeit":
              case "Skontodatum":
              case "Fällig am":
              case "Nächste":
              case "Letztmals":
              case "Erstellt am":
              case "Erstmalig":
              case "Letztmalig":
              case "Buchung":
              case "Wert":
                mDT.Rows[0][dt.Ordinal]                 = MibelixProcs.ConvHbci2DateString(_dr[dc.Ordinal].ToString());
                break;
              default:
                mDT.Rows[0][dt.Ordinal]                 = _dr[dc.Ordinal];
                break;
            }
            // Each source column fills at most one target, since mDT column names are unique.
            break;
          }
        }
      }
      grd.ItemsSource                           = mDT.DefaultView;
      grd.Items.Refresh();
    }
    #endregion

    #endregion

    #region neu
    /// <summary>
    /// Scales the visible columns so their widths add up to the grid width minus 2. Example: grid
    /// 802 px, columns summing to 1000 px, factor 0.8, so a 250 px column becomes 200. Does nothing
    /// when the widths already match or the grid has no width; always returns true.
    /// </summary>
    public bool ResizeColumns()
    {
      double aw = (grd.ActualWidth - 2);
      double w  = 0;
      foreach (DataGridColumn gc in grd.Columns)
      {
        if (gc.Visibility == Visibility.Visible)
        {
          w += gc.ActualWidth;
        }
      }

      if (w != aw && aw > 0)
      {
        double f = aw / w;
        for (int i = grd.Columns.Count - 1; i > -1; i--)
        {
          if (grd.Columns[i].Visibility == Visibility.Visible)
          {
            grd.Columns[i].Width = new DataGridLength((grd.Columns[i].ActualWidth * f), DataGridLengthUnitType.Pixel);
          }
        }
      }
      return true;
    }
    #endregion
  }


  /// <summary>
  /// Account entry for binding, e.g. in a checked list; only isChecked raises PropertyChanged, the
  /// other properties do not notify.
  /// </summary>
  public class clsKto : INotifyPropertyChanged
  {
    private bool _isChecked = false;

    public bool isChecked
    {
      set
      {
        _isChecked = value;
        OnChanged("isChecked");
      }
      get { return _isChecked; }
    }

    public string Kontonummer { get; set; }
    public string Kontoname { get; set; }
    public int KontoID { get; set; }

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged only when a handler is attached.
    /// </summary>
    private void OnChanged(string prop)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(prop));
    }
    #endregion
  }
}
