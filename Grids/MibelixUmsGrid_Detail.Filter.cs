/*
 * Filters, sorts and lays out the rows of a booking grid. SetColumns turns a saved GridTable
 * layout into DataGrid column order, width, visibility and edit rights, and builds a DataTable
 * with matching column types. FilterUms either reloads every row from the database when the search
 * text is empty, or rebuilds the shown list _umsaetze from the full list _umsaetzeKomplett.
 * FilterInUms and FilterSplit apply the mSuche criteria and turn matching split parts into extra
 * rows. While filtering, income and expense totals are summed into Global.gEinnahmen and
 * Global.gAusgaben. The sorting, scrolling, resize and expand handlers keep the selection,
 * expanded detail rows and the saved sort state in step with the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Serialize;
using System.ComponentModel;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaktionslogik für MibelixUmsGrid_Detail.xaml
    /// </summary>
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {

        /// <summary>
        /// Builds a row's mark tooltip from the colour entry that the marking colour set returns
        /// for Flags. Flag value 1 adds a line about the right mouse button, and a non-empty Datei
        /// adds a "Datei:" line. With no colour entry, only the file line is returned, or null when
        /// Datei is empty too. Example: Flags 1 with a file name gives three lines: the colour
        /// name, the hint and the file.
        /// </summary>
        private string GetFlagToolTip(int Flags, string Datei)
        {
            clsFarbe fB; string s = "";

            fB = MibelixOption.Farben.Typ(clsFarben.eFarbTyp.enMarkieren).FarbeByRef(Flags);
            if (fB != null)
            {
                if (Flags == 1) s = fB.Name + Environment.NewLine + "rechte Maustaste: Lastschrift-Markierung entfernen / Lastschrift übernehmen";
                else s = fB.Name;
                if (!string.IsNullOrEmpty(Datei)) s = s + Environment.NewLine + "Datei: " + Datei;
                return s;
            }
            else
                if (!string.IsNullOrEmpty(Datei)) return "Datei: " + Datei;
                else return null;
        }

        private void CancelLoad()
        {
            // This method only raises the flag; it stops no work by itself.
            mCancelLoad = true;
        }
        /// <summary>
        /// Matches by ID rather than by reference, so an equal booking taken from another list
        /// still finds its row. Only the first match is selected and scrolled into view. When no
        /// item has that ID, selection and scroll position stay as they were.
        /// </summary>
        private void SelectUmsatz(MibelixUmsatz ums)
        {
            foreach (MibelixUmsatz u in mGrid.Items)
            {
                if (u.ID == ums.ID)
                {
                    mGrid.SelectedItem = u;
                    mGrid.ScrollIntoView(u);
                    break;
                }
            }
        }

        /// <summary>
        /// Makes sure the layout has a "Steuer" column. When no column has that name, one is
        /// appended with fixed settings at Index 20. A layout that already has the column is left
        /// untouched.
        /// </summary>
        private void CheckSteuerColumn(GridTable gt)
        {
            bool bSteuerExists = false;
            foreach (GridColumn gC in gt.Columns)
            {
                if (gC.Name == "Steuer")
                {
                    bSteuerExists = true;
                    break;
                }
            }
            if (!bSteuerExists)
            {
                GridColumn gCol = new GridColumn();
                gCol.Name = "Steuer";
                gCol.Binding = "Steuer";
                gCol.Index = 20;
                gCol.Width = 50.0;
                gCol.WidthUnit = DataGridLengthUnitType.Pixel;
                gCol.Align = 2;
                gCol.Flag = 4;
                gCol.Type = 8;
                gt.Columns.Add(gCol);
            }
        }
        /// <summary>
        /// Moves the "Konto" column to position 2 and shifts every other column whose Index is
        /// above 1 one place to the right. Example: columns at 2 and 3 move to 3 and 4, while Konto
        /// at 5 becomes 2. The early break when Konto is already at 2 keeps repeated calls from
        /// shifting the other columns again. A layout without a Konto column is not changed.
        /// </summary>
        private void CheckKontoColumn(GridTable gt)
        {
            foreach (GridColumn gC in gt.Columns)
            {
                if (gC.Name == "Konto")
                {
                    if (gC.Index == 2) // war vorher am Anfang -> schon aktualisiert
                        break;
                    gC.Index = 2;
                    foreach (GridColumn gCol in gt.Columns)
                    {
                        if (gCol.Name != "Konto")
                        {
                            if (gCol.Index > 1)
                                gCol.Index++;
                        }

                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Applies a GridTable layout to aGrid and rebuilds mTable, lDesignIndex, the sort fields
        /// and the expandable panels. Any exception is shown in a message box instead of being
        /// passed to the caller.
        /// </summary>
        private void SetColumns(GridTable gt)
        {

            try
            {
                ColumnFlags flag = new ColumnFlags();
                double d1 = 100; double d2 = 100;
                // On a reload the layout is applied only when mPayPalShort is set and the Gebühr
                // column, if present, is visible. The widths of Verwendungszweck and Name are
                // saved so they can be written back at the end.
                if (mbLoaded)
                {
                    if (!mPayPalShort) return;
                    foreach (GridColumn gc in gt.Columns)
                    {
                        if (gc.Name == "Gebühr")
                        {
                            flag = new ColumnFlags(gc.Flag);
                            if (!flag.Visible)
                                return;
                            break;
                        }
                        // The loop breaks at Gebühr, so only Verwendungszweck or Name columns
                        // listed before it have their widths taken; otherwise d1 and d2 keep 100.
                        if (gc.Name == "Verwendungszweck") d1 = gc.Width;
                        else if (gc.Name == "Name") d2 = gc.Width;
                    }
                }

                int i = 0;
                // The DataTable is created fresh each time, so columns from an earlier call do not
                // pile up.
                mTable = new System.Data.DataTable();
                mbExtendLastCol = gt.ExtendLastCol;
                msColSort = gt.SortCol;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
                // Keeps the design indices in the unsorted order of gt.Columns.
                lDesignIndex = new List<int>();
                foreach (GridColumn gc in gt.Columns)
                {
                    lDesignIndex.Add(gc.Index);
                }
                // UmsAbsteigend is true only when the saved sort column is Buchung and the saved
                // direction is not SORT_ASC.
                if (msColSort == "Buchung")
                {
                    UmsAbsteigend = !mbColSortAsc;
                }
                else
                    UmsAbsteigend = false;
                lColumns = gt.Columns;
                // lColumnsUnsorted keeps the list in its saved order; lColumns is then replaced by
                // a copy ordered by Index, so the loop below sees the columns from left to right.
                lColumnsUnsorted = lColumns;
                // sortieren...
                lColumns = lColumns.OrderBy(si => si.Index).ToList();

                AddExpandableOptionUms();
                AddExpandableDetails();

                grd.Children.Add(Exop_Ums);
                grd.Children.Add(Exop_Ums_Details);
                mCol = null;

                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

                // Becomes 1 once a Konto column with Index above 2 has been passed. Every column
                // after it then gets its DisplayIndex raised by one.
                int nKontoAdd = 0;
                foreach (GridColumn gc in lColumns)
                {
                    flag = new ColumnFlags(gc.Flag);
                    switch (gc.Name)
                    {
                        case "Auszug":
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                        case "Gebühr":
                            // Amount and balance columns are typed decimal; every other column is
                            // stored as string.
                            mTable.Columns.Add(gc.Name, typeof(decimal));
                            break;
                        default:
                            mTable.Columns.Add(gc.Name, typeof(string));
                            break;
                    }
                    i = 0;
                    // The Flags layout entry always drives the grid's second column, whatever that
                    // column's header says. Its width is in pixels and its minimum width is 5.
                    if (gc.Binding == "Flags")
                    {
                        DataGridColumn dgc = aGrid.Columns[1];
                        dgc.DisplayIndex = gc.Index;
                        dgc.Visibility = flag.Visible ? Visibility.Visible : Visibility.Hidden;
                        dgc.Width = new DataGridLength(gc.Width, DataGridLengthUnitType.Pixel);
                        dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
                        dgc.MinWidth = 5.0;
                    }
                    else if (gc.Binding == "Expand")
                    {
                        // The new header style takes over the first setter of the existing header
                        // style of the grid's first column, so that setter survives the style
                        // swap.
                        Style sty = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
                        Style st = aGrid.Columns[0].HeaderStyle;
                        sty.Setters.Add(st.Setters[0]);
                        aGrid.Columns[0].HeaderStyle = sty;
                    }
                    else if (gc.Binding == "Konto")
                    {
                        // The Konto entry moves no grid column here; it only decides the shift
                        // applied to the columns after it.
                        if (gc.Index > 2)
                            nKontoAdd = 1;
                    }
                    else
                    {
                        // For other entries the grid column is found by comparing its header text
                        // with the layout name, and only the first match is changed.
                        foreach (DataGridColumn dgc in aGrid.Columns)
                        {
                            if (dgc.Header.ToString() == gc.Name)
                            {
                                dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
                                if (gc.Name == "Flags") dgc.Header = "";
                                // Example: Konto at Index 5 sets nKontoAdd to 1, so Betrag at
                                // Index 6 gets DisplayIndex 7.
                                dgc.DisplayIndex = gc.Index + nKontoAdd;
                                // Gebühr can be visible only when both mbPayPalKonto and
                                // mPayPalShort are set, and then only if its layout flag allows
                                // it. Otherwise it stays hidden.
                                if (gc.Name == "Gebühr")
                                    if (mbPayPalKonto && mPayPalShort)
                                        dgc.Visibility = flag.Visible ? Visibility.Visible : Visibility.Hidden;
                                    else
                                        dgc.Visibility = Visibility.Hidden;
                                else
                                    dgc.Visibility = flag.Visible ? Visibility.Visible : Visibility.Hidden;
                                // A NaN width in the layout falls back to 100 pixels, or to a
                                // value of 1 in any other unit.
                                if (!double.IsNaN(gc.Width))
                                {
                                    dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                                }
                                else
                                {
                                    if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                                        dgc.Width = new DataGridLength(100.0, gc.WidthUnit);
                                    else
                                        dgc.Width = new DataGridLength(1.0, gc.WidthUnit);
                                }
                                // Remembers the grid column that matches the saved sort column, so
                                // the sort can be shown on it later.
                                if (dgc.Header.ToString() == msColSort)
                                    mCol = dgc;
                                dgc.CanUserReorder = !flag.CannotReorder;
                                dgc.CanUserResize = !flag.CannotResize;
                                // Any single editable column switches the whole grid out of
                                // read-only mode.
                                dgc.IsReadOnly = !flag.Edit;
                                if (!dgc.IsReadOnly)
                                    aGrid.IsReadOnly = false;
                                // Date columns and amount columns get minimum widths from
                                // dMinWidthDatum and dMinWidthBetrag.
                                switch (gc.Name)
                                {
                                    case "Buchung":
                                    case "Wert":
                                        dgc.MinWidth = dMinWidthDatum;
                                        break;
                                    case "Betrag":
                                    case "Soll":
                                    case "Haben":
                                    case "Saldo":
                                    case "Gebühr":
                                        dgc.MinWidth= dMinWidthBetrag;
                                        break;
                                  }
                                break;
                            }
                            i++;
                        }
                    }

                }
                // Writes the saved widths back into the layout objects after the rebuild, so the
                // next save keeps those widths.
                if (mbLoaded)
                {
                    foreach (GridColumn gc in gt.Columns)
                    {
                        if (gc.Name == "Verwendungszweck") gc.Width = d1;
                        else if (gc.Name == "Name") gc.Width = d2;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixDataGrid:SetColumns", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds the shown rows from the current search. An empty search text means a full
        /// reload from the database. Any other text filters the full in-memory list through
        /// SearchInUms.
        /// </summary>
        private void FilterUms()
        {
            // Replacing mSuche with a new MibelixUmsSuche drops every other search criterion.
            // Area, area number and account are refilled from the current view.
            if (mSuche.Text == "")
            {
                bDoFilter = false;
                Mouse.OverrideCursor = Cursors.Wait;
                mSuche = new MibelixUmsSuche();
                mSuche.Bereich = mBereich.Bereich;
                mSuche.BereichNummer = mBereich.BereichNumber;
                mSuche.Konto = mKontoID;
                string st = GetRS(mKontoID, mBereich, false, false);
                // Any earlier record sets are closed before they are replaced, so their handles
                // are not left open.
                if (mRS != null)
                    mRS.Close();
                mRS = new RecordSet(st, mDB);
                mbSuche = true;
                // The handler is added on every call of either branch, so repeated filtering
                // registers it again.
                aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
                if (mRSZusatz != null)
                    mRSZusatz.Close();
                mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + mKontoID.ToString() + " order by ID", mDB);
                CheckKontoColumnVisibility(false);
                // mbSuche is true only while the fill runs, and the wait cursor is shown during
                // the load.
                if (mbBasis) FillBasisUms(mKey, mRS);
                else Fill(mKey, mRS);
                Mouse.OverrideCursor = null;
                mbSuche = false; ;
            }
            else
            {
                // Resets the totals before the loop, because SearchInUms adds each matching amount
                // to them.
                bDoFilter = MibelixOption.Flag.UmsDoFilter;
                _umsaetze.Clear();
                mbSuche = true;
                Global.gEinnahmen = 0.0;
                Global.gAusgaben = 0.0;
                Global.gEndSaldo = 0.0;
                Mouse.OverrideCursor = Cursors.Wait;
                int newRowNumber = 0;
                // Rows are walked in the order of _umsaetzeKomplett, and each match gets the next
                // RowNumber starting at 0. Split parts that match are added inside SearchInUms,
                // before their parent would be.
                for (int x = 0; x < _umsaetzeKomplett.Count; x++)
                {
                    MibelixUmsatz ums = _umsaetzeKomplett[x];
                    if (SearchInUms(ref ums))
                    {
                        ums.RowNumber = newRowNumber++;
                        _umsaetze.Add(ums);
                    }
                }
                Mouse.OverrideCursor = null;
                // With no match the grid is left empty and only a message is shown.
                if (_umsaetze.Count == 0)
                {
                    MessageBox.Show("Die Suche ergab kein Ergebnis.", "Suche", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    Row = 0;
                    aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
                }

            }

        }
        /// <summary>
        /// Checks one booking against mSuche.Text across its main fields and adds the amount to the
        /// income or expense total when it matches. Text fields are upper-cased before the
        /// comparison, while the amount, BLZ and account number strings are compared as they are.
        /// Only an upper-case search text therefore matches the text fields regardless of case.
        /// </summary>
        private bool SearchInUms(ref MibelixUmsatz ums)
        {
            // Without an active search or with empty text, no row matches.
            if (!mbSuche || String.IsNullOrEmpty(mSuche.Text))
                return false;

            if (ums != null)
            {
                if (ums.Buchungstext.ToUpper().Contains(mSuche.Text)
                    || ums.Verwendungszweck.ToUpper().Contains(mSuche.Text)
                    || ums.Notiz.ToUpper().Contains(mSuche.Text)
                    || ums.Name.ToUpper().Contains(mSuche.Text)
                    || ums.BetragAsString.Contains(mSuche.Text)
                    || ums.KatName.ToUpper().Contains(mSuche.Text)
                    || ums.BLZ_Konto.Contains(mSuche.Text) || ums.Kontonummer.Contains(mSuche.Text))
                {
                    // Amounts above zero count as income; zero and negative amounts go to the
                    // expense total.
                    if (ums.Betrag > 0) Global.gEinnahmen += ums.Betrag;
                    else Global.gAusgaben += ums.Betrag;
                    return true;
                }
                else if (ums.IsSplit)
                {
                    foreach (MibelixSplitBuchung sB in ums.SplitBuchungen)
                    {
                        MibelixUmsatz umsSB = new MibelixUmsatz();
                        if (sB.VWZ.ToUpper().Contains(mSuche.Text)
                            || sB.Notiz.ToUpper().Contains(mSuche.Text)
                            || sB.Name.ToUpper().Contains(mSuche.Text)
                            || sB.Betrag.ToString().Contains(mSuche.Text)
                            || sB.KatName.ToUpper().Contains(mSuche.Text))
                        {
                            double d = MibelixProcs.BetragWert(sB.Betrag);
                            if (d > 0) Global.gEinnahmen += d;
                            else Global.gAusgaben += d;
                            // The part row is a shallow copy of the parent with the part's ID,
                            // texts, category and amount. UmsID points back to the parent,
                            // IsZusatz marks it as an added row, and an empty SplitBuchungen list
                            // keeps it from being split again.
                            umsSB = ums.ShallowCopy();
                            umsSB.ID = sB.ID;
                            umsSB.UmsID = ums.ID;
                            umsSB.Name = sB.Name;
                            umsSB.Notiz = sB.Notiz;
                            umsSB.Kategorie = sB.Kategorie;
                            umsSB.KatName = sB.KatName;
                            umsSB.Verwendungszweck = sB.VWZ;
                            umsSB.BetragAsString = sB.Betrag;
                            // A non-negative amount goes to Haben and a negative one to Soll.
                            if (d >= 0) umsSB.Haben = d;
                            else umsSB.Soll = d;
                            umsSB.Betrag = d;
                            umsSB.SaldoShow = "(Splitbuchung)";
                            umsSB.Betrag = d;
                            umsSB.IsSplit = false;
                            umsSB.VisIsSplit = Visibility.Collapsed;
                            umsSB.IsZusatz = true;
                            umsSB.ShowDetails = true;
                            umsSB.VisShowDetails = Visibility.Visible;
                            umsSB.SplitBuchungen = new List<MibelixSplitBuchung>();
                            _umsaetze.Add(umsSB);
                        }
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// Applies every active mSuche criterion to one booking. iCount counts the criteria that
        /// have been applied, and bret holds the running result. As soon as an applied criterion
        /// fails, the booking is handed to FilterSplit, which may still add matching split parts. A
        /// booking that passes gets the next RowNumber, is added to _umsaetze and, when bSaldo is
        /// set, adds its amount to the totals.
        /// </summary>
        private bool FilterInUms(MibelixUmsatz ums, bool bSaldo, ref int newRowNumber)
        {
            int iCount = 0;
            bool bret = false;
            if (!String.IsNullOrEmpty(mSuche.Text))
            {
                iCount++;
                // HasText reports the match through bret, not through its return value.
                if (!HasText(ums, mSuche.Text, ref bret)) return false;
                if (!String.IsNullOrEmpty(mSuche.Text2))
                {
                    bool b2 = false;
                    // optText decides how Text2 combines with the first text: 0 ignores it, 1
                    // requires both, 2 rejects rows that also contain Text2, and 3 accepts rows
                    // that contain either text.
                    switch (mSuche.optText)
                    {
                        case 0: break;
                        case 1:
                            if (bret)
                            {
                                HasText(ums, mSuche.Text2, ref b2);
                                bret = b2;
                            }
                            break;
                        case 2:     // NOT
                            if (bret)
                            {
                                HasText(ums, mSuche.Text2, ref b2);
                                if (b2) bret = false;
                            }
                            break;
                        case 3:     // OR
                            if (!bret)
                            {
                                HasText(ums, mSuche.Text2, ref b2);
                                bret = b2;
                            }
                            break;
                    }
                }
            }
            if (iCount > 0 && !bret)
                return FilterSplit(ums, bSaldo, ref newRowNumber);
            // Category filter: a positive value must match exactly, 0 accepts category 0 or -1,
            // and -2 accepts only -2. Other negative values set no category filter.
            if (mSuche.Kategorie > 0)
            {
                bret = ums.Kategorie == mSuche.Kategorie;
                iCount++;
            }
            else if (mSuche.Kategorie == 0)
            {
                bret = ums.Kategorie == mSuche.Kategorie || ums.Kategorie == -1;
                iCount++;
            }
            else if (mSuche.Kategorie == -2) // nur unmarkierte
            {
                bret = ums.Kategorie == mSuche.Kategorie;
                iCount++;
            }
            if (iCount > 0 && !bret)
                return FilterSplit(ums, bSaldo, ref newRowNumber);
            // A positive Flag must match exactly, a negative one accepts only unmarked rows with
            // Flags 0, and 0 sets no flag filter.
            if (mSuche.Flag > 0)
            {
                iCount++;
                bret = ums.Flags == mSuche.Flag;
            }
            else if (mSuche.Flag < 0) // ohne Kennzeichnung
            {
                iCount++;
                bret = ums.Flags == 0;
            }
            if (iCount > 0 && !bret)
                return FilterSplit(ums, bSaldo, ref newRowNumber);
            // Steuer 1 keeps rows without tax and 2 keeps rows with tax above zero. Any other
            // positive value counts as applied but leaves bret as it was.
            if (mSuche.Steuer > 0)
            {
                iCount++;
                switch (mSuche.Steuer)
                {
                    case 1: bret = ums.Steuer == 0; break;
                    case 2: bret = ums.Steuer > 0; break;
                }
            }
            if (iCount > 0 && !bret)
                return FilterSplit(ums, bSaldo, ref newRowNumber);
            // Amount filter: 1 keeps negative amounts, 2 zero or positive ones, 3 the inclusive
            // range Betrag1 to Betrag2, 4 amounts above Betrag1 and 5 amounts below Betrag2.
            // Example: with option 3 and the range 10 to 50, amounts of 10 and 50 pass and 50.01
            // fails.
            if (mSuche.Betrag > 0)
            {
                iCount++;
                switch (mSuche.Betrag)
                {
                    case 1: bret = ums.Betrag < 0; break;
                    case 2: bret = ums.Betrag >= 0; break;
                    case 3: bret = ums.Betrag >= mSuche.Betrag1 && ums.Betrag <= mSuche.Betrag2; break;
                    case 4: bret = ums.Betrag > mSuche.Betrag1; break;
                    case 5: bret = ums.Betrag < mSuche.Betrag2; break;
                }
            }
            if (iCount > 0 && !bret)
                return FilterSplit(ums, bSaldo, ref newRowNumber);
            // The four "Nur" options are combined with AND. When one of them is the first applied
            // criterion, it sets bret fresh instead of combining with the result so far.
            if (mSuche.NurUngelesen)
            {
                iCount++;
                if (iCount == 1)
                    bret = ums.IsRead == 1;
                else
                    bret &= ums.IsRead == 1;
            }
            if (mSuche.NurDatei)
            {
                iCount++;
                if (iCount == 1)
                    bret = !string.IsNullOrEmpty(ums.Datei);
                else
                    bret = bret && !string.IsNullOrEmpty(ums.Datei);
            }
            if (mSuche.NurLastschrift)
            {
                iCount++;
                if (iCount == 1)
                    bret = ums.GVCode == "005" || ums.GVCode == "105";
                else
                    bret = bret && (ums.GVCode == "005" || ums.GVCode == "105");
            }
            if (mSuche.NurNotAuswertung)
            {
                iCount++;
                if (iCount == 1)
                    bret = !ums.IsAuswertung;
                else
                    bret = bret && !ums.IsAuswertung;
            }
            // With no criterion applied at all, every booking passes.
            if (iCount == 0)
                bret = true;
            // A failure in the "Nur" options also falls back to the split parts.
            if (!bret)
                bret = FilterSplit(ums, bSaldo, ref newRowNumber);
            else
            {
                ums.RowNumber = newRowNumber++;
                if (bSaldo)
                {
                    if (ums.Betrag < 0) Global.gAusgaben += ums.Betrag;
                    else Global.gEinnahmen += ums.Betrag;
                }
                _umsaetze.Add(ums);
            }
            return bret;
        }
        /// <summary>
        /// Searches the split parts of a booking that did not match as a whole. It returns true if
        /// at least one part matched, and adds one row per matching part with consecutive
        /// RowNumbers. Criteria that only exist on the whole booking (unread, file, positive Flag,
        /// Steuer, a Markierung other than "(alle)") make it return false at once. The options
        /// NurLastschrift, NurNotAuswertung and a negative Flag are not checked for parts.
        /// </summary>
        private bool FilterSplit(MibelixUmsatz ums, bool bSaldo, ref int newRowNumber)
        {
            if (ums.SplitBuchungen == null)
                return false;
            if (mSuche.NurUngelesen || mSuche.NurDatei || (mSuche.Flag > 0) || (mSuche.Steuer > 0) || (!string.IsNullOrEmpty(mSuche.Markierung) && mSuche.Markierung != "(alle)"))
                return false;

            bool bret = false;
            bool bret1 = false;
            int iCount = 0;
            foreach (MibelixSplitBuchung sB in ums.SplitBuchungen)
            {
                // Each part is judged on its own, so the count and the result are reset before it
                // is checked.
                iCount = 0;
                bret = false;
                if (!String.IsNullOrEmpty(mSuche.Text))
                {
                    // A part without the text is skipped; the other parts are still checked.
                    if (!HasSplitbuchungText(sB, mSuche.Text, ref bret)) continue;
                    iCount++;
                }
                // Text2 is combined by optText in the same way as for whole bookings. Text2 counts
                // as a criterion even when the first text is empty.
                if (!String.IsNullOrEmpty(mSuche.Text2))
                {
                    bool b2 = false;
                    switch (mSuche.optText)
                    {
                        case 0: break;
                        case 1:
                            if (bret)
                            {
                                HasSplitbuchungText(sB, mSuche.Text2, ref b2);
                                bret = b2;
                            }
                            break;
                        case 2:
                            if (bret)
                            {
                                HasSplitbuchungText(sB, mSuche.Text2, ref b2);
                                if (b2) bret = false;
                            }
                            break;
                        case 3:
                            if (!bret)
                            {
                                HasSplitbuchungText(sB, mSuche.Text2, ref b2);
                                bret = b2;
                            }
                            break;
                    }
                    iCount++;
                }
                if (!bret && iCount > 0) continue;

                // Same category rule as for whole bookings: positive is exact, 0 also accepts -1,
                // -2 accepts only -2.
                if (mSuche.Kategorie > 0)
                {
                    bret = sB.Kategorie == mSuche.Kategorie;
                    iCount++;
                }
                else if (mSuche.Kategorie == 0)
                {
                    bret = sB.Kategorie == mSuche.Kategorie || sB.Kategorie == -1;
                    iCount++;
                }
                else if (mSuche.Kategorie == -2) // nur unmarkierte
                {
                    bret = sB.Kategorie == mSuche.Kategorie;
                    iCount++;
                }
                if (!bret && iCount > 0) continue;

                // The part's amount is held as a string and is converted by
                // MibelixProcs.BetragWert before the range checks. This check does not raise
                // iCount, because it is the last criterion.
                if (mSuche.Betrag > 0)
                {
                    double dB = MibelixProcs.BetragWert(sB.Betrag);
                    switch (mSuche.Betrag)
                    {
                        case 1: bret = dB < 0; break;
                        case 2: bret = dB >= 0; break;
                        case 3: bret = dB >= mSuche.Betrag1 && dB <= mSuche.Betrag2; break;
                        case 4: bret = dB > mSuche.Betrag1; break;
                        case 5: bret = dB < mSuche.Betrag2; break;
                    }
                }
                // bret1 collects an OR over all parts. A part is taken only when some criterion
                // set bret to true, so with no text, category or amount filter active no part is
                // added.
                bret1 |= bret;
                if (bret) // nur Splitbuchungen mit Kriterium übernehmen
                {
                    MibelixUmsatz umsSB = new MibelixUmsatz();
                    double d = MibelixProcs.BetragWert(sB.Betrag);
                    // Totals change only when the caller asks for it with bSaldo.
                    if (bSaldo)
                    {
                        if (d > 0) Global.gEinnahmen += d;
                        else Global.gAusgaben += d;
                    }
                    umsSB = ums.ShallowCopy();
                    umsSB.ID = sB.ID;
                    umsSB.UmsID = ums.ID;
                    umsSB.Name = sB.Name;
                    umsSB.Notiz = sB.Notiz;
                    umsSB.Kategorie = sB.Kategorie;
                    umsSB.KatName = sB.KatName;
                    umsSB.Verwendungszweck = sB.VWZ;
                    umsSB.BetragAsString = sB.Betrag;
                    if (d >= 0) umsSB.Haben = d;
                    else umsSB.Soll = d;
                    umsSB.Betrag = d;
                    umsSB.SaldoShow = "(Splitbuchung)";
                    umsSB.Betrag = d;
                    umsSB.IsSplit = false;
                    umsSB.VisIsSplit = Visibility.Collapsed;
                    umsSB.IsZusatz = true;
                    umsSB.ShowDetails = true;
                    umsSB.VisShowDetails = Visibility.Visible;
                    umsSB.SplitBuchungen = new List<MibelixSplitBuchung>();
                    umsSB.RowNumber = newRowNumber++;
                    _umsaetze.Add(umsSB);
                }
            }
            return bret1;
        }
        /// <summary>
        /// Sets bRet to true when the chosen field set contains Text, and never sets it to false,
        /// so the caller must clear it first. The return value is always true. mSuche.Felder
        /// selects the fields: 0 all fields, 1 FullName, 2 Verwendungszweck, 3 amount string, 4
        /// Buchungstext, 5 Notiz, 6 category name. Any other value matches nothing.
        /// </summary>
        private bool HasText(MibelixUmsatz ums, string Text, ref bool bRet)
        {
            switch (mSuche.Felder)
            {
                case 0:
                    if (ums.Buchungstext.ToUpper().Contains(Text)
                        || ums.Verwendungszweck.ToUpper().Contains(Text)
                        || ums.Notiz.ToUpper().Contains(Text)
                        || ums.Name.ToUpper().Contains(Text)
                        || ums.BetragAsString.Contains(Text)
                        || ums.KatName.ToUpper().Contains(Text)
                        || ums.BLZ_Konto.Contains(Text)
                        || ums.Kontonummer.Contains(Text)
                        )
                        bRet = true;
                    else
                    {
                        if (ums.KatName.ToUpper().Contains(Text)) bRet = true;
                        // A booking whose EditStatus has the _Split bit also matches any text
                        // contained in "(SPLITBUCHUNG)", such as "SPLIT".
                        if ((ums.EditStatus & (int)UmsEditStatus._Split) == (int)UmsEditStatus._Split)
                        {
                            if ("(SPLITBUCHUNG)".Contains(Text)) bRet = true;
                        }
                    }
                    break;
                case 1:
                    if (ums.FullName.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 2:
                    if (ums.Verwendungszweck.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 3:
                    if (ums.BetragAsString.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 4:
                    if (ums.Buchungstext.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 5:
                    if (ums.Notiz.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 6:
                    if (ums.KatName.ToUpper().Contains(Text))
                        bRet = true;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Does the same search as the booking version, but reads the fields from the current
        /// record. Category names are looked up in Global.gKat by the stored Kategorie ID, and an
        /// ID with no entry yields no category match.
        /// </summary>
        private bool HasText(RecordSet rs, string Text, ref bool bRet)
        {
            switch (mSuche.Felder)
            {
                case 0:
                    if (rs.GetValue("Buchungstext").ToUpper().Contains(Text))
                        bRet = true;
                    if (rs.GetValue("VWZ").ToUpper().Contains(Text)
                        || rs.GetValue("Notiz").ToUpper().Contains(Text)
                        || rs.GetValue("Name").ToUpper().Contains(Text)
                        || rs.GetValue("Betrag").ToUpper().Contains(Text))
                        bRet = true;
                    else
                    {
                        if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
                            if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(Text)) bRet = true;
                        if ((rs.GetLong("EditStatus") & (int)UmsEditStatus._Split) == (int)UmsEditStatus._Split)
                        {
                            if ("(SPLITBUCHUNG)".Contains(Text)) bRet = true;
                        }
                    }
                    break;
                case 1:
                    if (rs.GetValue("Name").ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 2:
                    if (rs.GetValue("VWZ").ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 3:
                    if (rs.GetValue("Betrag").ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 4:
                    if (rs.GetValue("Buchungstext").ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 5:
                    if (rs.GetValue("Notiz").ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 6:
                    if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
                        if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(Text)) bRet = true;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Search for one split part. The Felder values match those of HasText, but 4
        /// (Buchungstext) has no case, so that setting never matches a part. Unlike HasText it
        /// returns bRet, which FilterSplit uses to skip non-matching parts.
        /// </summary>
        private bool HasSplitbuchungText(MibelixSplitBuchung umsSplit, string Text, ref bool bRet)
        {
            switch (mSuche.Felder)
            {
                case 0:
                    if (umsSplit.VWZ.ToUpper().Contains(Text)
                        || umsSplit.Notiz.ToUpper().Contains(Text)
                        || umsSplit.Name.ToUpper().Contains(Text)
                        || umsSplit.Betrag.ToUpper().Contains(Text))
                        bRet = true;
                    else
                    {
                        if (umsSplit.KatName.ToUpper().Contains(Text)) bRet = true;
                    }
                    break;
                case 1:
                    if (umsSplit.Name.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 2:
                    if (umsSplit.VWZ.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 3:
                    if (umsSplit.Betrag.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 5:
                    if (umsSplit.Notiz.ToUpper().Contains(Text))
                        bRet = true;
                    break;
                case 6:
                    if (umsSplit.KatName.ToUpper().Contains(Text))
                        bRet = true;
                    break;
            }
            return bRet;
        }
        /// <summary>
        /// Only horizontal scrolling is passed on. Every item that has ever been expanded gets the
        /// new offset, so the scroll bars of its detail view stay aligned with the grid.
        /// </summary>
        private void aGrid_OnScroll(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange == 0) return;
            foreach (MibelixUmsatz ums in aGrid.Items)
            {
                if (ums.WasExpanded)
                {
                    SetScrollViewer(ums, e.HorizontalOffset);
                }
            }
        }
        /// <summary>
        /// Offset 0 is ignored. The row is found through RowNumber, which the filter methods assign
        /// in list order. When the row has no generated container or no MibelixUmsDetails inside
        /// it, nothing happens.
        /// </summary>
        private void SetScrollViewer(MibelixUmsatz ums, double hOffset)
        {
            if (hOffset == 0) return;
            DataGridRow row = GetRowItem(ums.RowNumber);
            if (row != null)
            {
                MibelixUmsDetails det = FindVisualChild<MibelixUmsDetails>(row);
                if (det != null && ums.WasExpanded)
                {
                    det.SetScrollBar(hOffset);
                }
            }
        }

        /// <summary>
        /// Replaces the DataGrid's own sort with SortDescriptions and sets e.Handled so the
        /// built-in sort does not also run. Selection events are turned off and the selected items
        /// are saved, then restored after the sort. The selection handler is called once by hand,
        /// and the last selected item is scrolled into view.
        /// </summary>
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                mDoUmsSelChanged = false;
                List<MibelixUmsatz> SI = new List<MibelixUmsatz>();
                foreach (MibelixUmsatz p in aGrid.SelectedItems)
                {
                    SI.Add(p);
                }
                // For other columns an unsorted or descending column becomes ascending, and an
                // ascending column becomes descending.
                bool bAsc = e.Column.SortDirection == null || e.Column.SortDirection == ListSortDirection.Descending;
                msColSort = e.Column.Header.ToString();
                // Buchung uses its own toggle: unsorted or descending becomes ascending, ascending
                // becomes descending. This direction is also stored in mGridTable so it is kept
                // with the layout.
                if (msColSort == "Buchung")
                {
                    if (e.Column.SortDirection != null)
                        mbColSortAsc = e.Column.SortDirection != ListSortDirection.Ascending;
                    else mbColSortAsc = true;
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
                    ListSortDirection dExp = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    aGrid.Items.SortDescriptions.Clear();
                    // When the UmsSortKonto option is set, the account ID is sorted first, so
                    // bookings stay grouped by account.
                    if (MibelixOption.Flag.UmsSortKonto)
                        aGrid.Items.SortDescriptions.Add(new SortDescription("KontoID", dExp));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", dExp));
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        dgc.SortDirection = null;
                    }
                    e.Column.SortDirection = dExp;
                    mCol = e.Column;
                    e.Handled = true;
                }
                else
                {
                    mCol = e.Column;
                    mbColSortAsc = bAsc;
                    ListSortDirection d = bAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    aGrid.Items.SortDescriptions.Clear();
                    if (MibelixOption.Flag.UmsSortKonto)
                        aGrid.Items.SortDescriptions.Add(new SortDescription("KontoID", d));
                    // The clicked column is sorted by its SortMemberPath, with BuchungsID as the
                    // tie-breaker in the same direction.
                    aGrid.Items.SortDescriptions.Add(new SortDescription(mCol.SortMemberPath, d));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", d));
                    // Clears the sort arrow on every column so only the clicked column shows one.
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        dgc.SortDirection = null;
                    }
                    mCol.SortDirection = d;
                    e.Handled = true;
                }
                foreach (MibelixUmsatz p in SI)
                {
                    aGrid.SelectedItems.Add(p);
                }
                mDoUmsSelChanged = true;
                aGrid_SelectionChanged(null, null);
                if (aGrid.SelectedItems.Count > 0) aGrid.ScrollIntoView(aGrid.SelectedItems[aGrid.SelectedItems.Count - 1]);
            }
            catch
            {
                // After a failure, selection events are turned back on so the grid does not stay
                // muted.
                mDoUmsSelChanged = true;
            }
        }
        private void OnSorted(object sender, ValueEventArgs<DataGridColumn> valueEventArgs)
        {
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// After loading, column widths are recalculated on every size change. The actual width of
        /// Verwendungszweck is then stored in Global.grdCustom.VWZWidth. Errors are swallowed, and
        /// the event keeps routing because Handled stays false.
        /// </summary>
        private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (mbLoaded)
                    ResizeColumns(false, false);
                foreach (DataGridColumn dg in aGrid.Columns)
                {
                    if (dg.Header.ToString() == "Verwendungszweck")
                    {
                        Global.grdCustom.VWZWidth = dg.ActualWidth;
                        break;
                    }
                }
            }
            catch { }
            e.Handled = false;
        }

        /// <summary>
        /// Toggles the detail area of the row whose image was clicked. WasExpanded stays true even
        /// after collapsing, so the row keeps taking part in the horizontal scroll sync.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MibelixUmsatz ums = (MibelixUmsatz)((FrameworkElement)sender).DataContext;
            ums.IsExpanded = !ums.IsExpanded;
            ums.VisIsExpanded = ums.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            ums.WasExpanded = true;
        }
    }
}
