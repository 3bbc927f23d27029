/*
 * Event handlers for a WPF DataGrid of MibelixUmsatz items turn mouse and keyboard input into
 * inline note editing, a category picker panel (spKat), context popups, read-status updates in the
 * database and events for the host. The handlers share position and mode fields: mRow and mID
 * track the current row, mbEdit marks an active cell edit, and mDoUmsSelChanged tells
 * aGrid_SelectionChanged whether a selection change came from the arrow-key code or from the user.
 * Clicks and keys that act on the selection go through GetSelectedIDs and the PopupClicked,
 * GridClicked and GridDblClicked events. Read status changes pass through MarkAsRead or
 * MarkUmsAsRead, which write LeseStatus rows inside transactions and keep each item's IsRead in
 * step.
 */
#nullable enable annotations
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Procs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Controls;
using System.Linq;
using Mibelix.Syleno.Print;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;

namespace Mibelix.Syleno.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        #region grid events

        /// <summary>
        /// A left click first clears the edit column and hides the category panel, then acts only
        /// on clicks inside a row. On an editable column with exactly one selected item it starts a
        /// cell edit and returns. Otherwise a click on display column 1 opens the row's file when
        /// Datei is set. Last, the Kategorie column opens the picker, and any other column ends
        /// edit mode and raises GridClicked.
        /// </summary>
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This is cleared before the row check, so a click outside the rows leaves no column
            // from an earlier click.
            editColumn = null;
            // Passing false hides the picker without recomputing the row's KatName.
            ResetKategorie(false);
            if (!IsRow(sender, e.OriginalSource as DependencyObject)) return;
            editCellInfo = aGrid.CurrentCell;
            editColumn = editCellInfo.Column;
            if (editColumn != null)
            {
                if (!editColumn.IsReadOnly && aGrid.SelectedItems.Count == 1)
                {
                    editUms = (MibelixUmsatz)aGrid.SelectedItem;
                    // On the column headed "Steuer" no edit is started, but the method still
                    // returns below, so that click raises nothing.
                    if (editColumn.Header.ToString() == "Steuer") { }
                    else
                    {
                        // The note text from before the edit is kept in mEditTextOld. mEditRow,
                        // mEditCol and mbEdit then record the cell under edit and switch the key
                        // handlers into edit mode.
                        mEditTextOld = editUms.Notiz;
                        aGrid.BeginEdit();
                        mEditRow = mRow;
                        mEditCol = aGrid.CurrentColumn.DisplayIndex;
                        mbEdit = true;
                    }
                    // This return keeps an editable click from opening the picker or raising
                    // GridClicked.
                    return;
                }
                // This is reached for read-only columns or for multi-selections, so a click on
                // column 1 can open the file even while several rows are marked.
                if (editColumn.DisplayIndex == 1)
                {
                    //öffne das Dokument
                    MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
                    if (!String.IsNullOrEmpty(ums.Datei)) ShowFile();
                }
            }
            // After a click that did not start an edit, the Kategorie column opens the picker.
            // Every other column ends edit mode and reports the row.
            if (IsKatColumn())
            {
                ShowKategorie(false);
            }
            else
            {
                mbEdit = false;
                GridClicked?.Invoke(mRow, mID);   // umsatz anzeigen
            }
        }

        /// <summary>
        /// A click on a column header whose content is an Image toggles the expanded state of every
        /// row and swaps the header icon. If the content is not an Image, for example a text
        /// header, the cast throws and the empty catch ends the call, so those headers do nothing
        /// here.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridColumnHeader? dh = sender as DataGridColumnHeader;
                if (dh != null)
                {
                    Image? im = (Image?)dh.Content;
                    if (im != null)
                    {
                        Image? sp = im;
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        // The icon is chosen from the state before the flip: rows that are about
                        // to collapse get the plus icon, and rows that are about to expand get the
                        // minus icon.
                        if (mColExpanded)
                        {
                            logo.UriSource = Global.uriPlus;
                        }
                        else
                        {
                            logo.UriSource = Global.uriMinus;

                        }
                        logo.EndInit();
                        sp.Source = logo;
                        mColExpanded = !mColExpanded;
                        // Every item gets the same state, so rows expanded or collapsed one at a
                        // time are overwritten. WasExpanded is set on all of them.
                        foreach (MibelixUmsatz ums in aGrid.Items)
                        {
                            ums.IsExpanded = mColExpanded;
                            ums.VisIsExpanded = ums.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                            ums.WasExpanded = true;
                        }
                        // If ResizeColumns(false, false) returns true and the horizontal scrollbar
                        // is on Auto, the scrollbar is hidden. Other scrollbar settings are left
                        // as they are.
                        if (ResizeColumns(false, false))
                        {
                            if (aGrid.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto) aGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Rows are yielded lazily, and only for items whose container has been generated, so
        /// virtualized rows that are off screen are skipped. Without an ItemsSource the sequence
        /// holds a single null instead of being empty, so callers must check each element.
        /// </summary>
        public IEnumerable<DataGridRow>? GetDataGridRows(DataGrid grid)
        {
            var itemsSource = grid.ItemsSource;
            if (itemsSource == null)
            {
                yield return null;
                yield break;
            }
            foreach (var item in itemsSource)
            {
                if (grid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    yield return row;
            }
        }

        /// <summary>
        /// This works on mGrid and returns null until its generator reports ContainersGenerated.
        /// ContainerFromIndex also gives null for an index whose row is not realized.
        /// </summary>
        private DataGridRow? GetRowItem(int index)
        {
            if (mGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return mGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Returns the width available for row details: ActualWidth minus 3, and minus the vertical
        /// scrollbar width plus 3 more when the estimated content height exceeds
        /// mGrid.ActualHeight. Example: Rows=10, RowHeight=20, collapsed, and a 17-pixel scrollbar
        /// give 200+30+17=247. A grid 240 high therefore gets the narrower width.
        /// </summary>
        private double GetDetailsWidth(int cnt = 0)
        {
            double dActuaWidth = ActualWidth - 3;
            // RowHeight is truncated to int before multiplying. When expanded, mAnzDetailRows
            // extra row heights are counted.
            int hohe = mColExpanded ? (Rows + mAnzDetailRows) * (int)RowHeight : Rows * (int)RowHeight;
            hohe += 30;
            hohe += (int)SystemParameters.HorizontalScrollBarHeight;
            // A non-zero cnt replaces the whole estimate, including the 30 and the scrollbar
            // height, with cnt*(RowHeight+75).
            if (cnt != 0)
                hohe = cnt * (int)(RowHeight + 75);
            double gh = mGrid.ActualHeight;
            if (hohe > gh)
            {
                dActuaWidth -= SystemParameters.VerticalScrollBarWidth + 3;
            }
            return dActuaWidth;
        }
        #endregion
        #region mouse events

        private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void aGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A right click on the column header opens the column popup. A right click on a row stores
        /// quick-search text from the clicked cell, selects the row unless several are marked, and
        /// opens the row popup.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsGridHeaderClicked(e))
            {
                ShowPopupColumns();
                return;
            }
            if (mIsColumContextMenuOpen)
                mIsColumContextMenuOpen = false;

            // ContainerFromElement maps the clicked element to its row container. It gives null
            // for clicks on the empty area below the rows, which end the handler.
            var dataGridRow = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (dataGridRow == null) return ;

            DependencyObject? dep = (DependencyObject)e.OriginalSource;
            // The walk climbs visual parents until it finds a DataGridCell or runs out of parents.
            // Outside a cell dep ends as null, and both quick-search fields keep their earlier
            // values.
            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            // bei Rechtsklick in dieselbe Zeile die Markierung erhalten, ansonsten selektieren
            // wegen Knopf "Offene Zahlung zuordnen"
            if (dep is DataGridCell)
            {
                DataGridCell? dgc = dep as DataGridCell;
                DataGridColumn? dgCol = dgc.Column;
                MibelixUmsatz ums = (MibelixUmsatz)dataGridRow.Item;
                // Cells are told apart by header text. Verwendungszweck and Kategorie take the
                // item's text, and other columns use the cell tooltip or an empty string.
                switch (dgCol.Header.ToString())
                {
                    case "Verwendungszweck":
                        msSchnellSucheAlle = ums.Verwendungszweck;
                        break;
                    case "Kategorie":
                        msSchnellSucheAlle = ums.KatName;
                        break;
                    default:
                        if (dgc.ToolTip != null)
                        {
                            msSchnellSucheAlle = dgc.ToolTip.ToString();
                        }
                        else msSchnellSucheAlle = "";
                        break;
                }
                // msSchnellSucheAlle keeps the full text and msSchnellSuche at most its first 25
                // characters. For example, a 40-character Verwendungszweck yields 25 characters.
                if (msSchnellSucheAlle.Length > 25)
                {
                    msSchnellSuche = msSchnellSucheAlle.Substring(0, 25);
                }
                else msSchnellSuche = msSchnellSucheAlle;
            }
            // With zero or one selected item, the clicked row becomes the selection and mID and
            // mRow follow its ID and RowNumber.
            if (aGrid.SelectedItems.Count < 2)
            {
                MibelixUmsatz? ums2 = (MibelixUmsatz?)dataGridRow.Item;
                mID = ums2.ID;
                mRow = ums2.RowNumber;
                aGrid.SelectedItem = dataGridRow.Item;
            }
            // When the row's details are showing, the popup is suppressed if mDetailsclicked is
            // set. The flag is cleared after every right click that reaches here.
            if (dataGridRow.DetailsVisibility == Visibility.Visible)
            {
                // es gab einen Doppel- oder einen einfachen Klick auf die Fenster
                if (!mDetailsclicked) ShowPopup(false);
            }
            else ShowPopup(false);
            mDetailsclicked = false;
        }

        /// <summary>
        /// A double click is ignored during a cell edit or while the picker is open. If
        /// mDetailsclicked is set, the double click only clears the flag; otherwise, for a click on
        /// a row, it raises GridDblClicked with mRow and mID.
        /// </summary>
        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mbEdit) return;
            if (spKat.Visibility == Visibility.Visible) return; // wegen ESC==>FocusManager.TryMoveFocus

            if (mDetailsclicked)
            {
                mDetailsclicked = false;
            }
            else
            {
                if (!IsRow(sender, e.OriginalSource as DependencyObject)) return;
                if (mbSuche)
                {
                    // ==> mRow muss auf Original-Zeile zeigen
                    MibelixUmsatz? u = mGrid.SelectedItem as MibelixUmsatz;
                    if (u!=null)
                    {
                        if (u.IsZusatz)
                        {
                            // ==> mID muss auf Original-Zeile zeigen
                            mID = u.UmsID;
                        }
                    }
                }
                GridDblClicked?.Invoke(mRow, mID);   // umsatz bearbeiten
            }
        }

        /// <summary>
        /// Handles key presses for the grid. The flags mKeyUp, mKeyDown and mbCancelEdit are reset
        /// for every key. Outside edit mode, DoPreviewKeyDown gets the first chance, and a true
        /// result ends handling. During an edit, caret keys in the cell's TextBox are prepared.
        /// After that, one branch of the else-if chain runs, in order: Escape, Delete, open picker,
        /// Ctrl shortcuts, Shift navigation, Home/End, arrows, plus/minus, Return. Any exception is
        /// swallowed by the final empty catch.
        /// </summary>
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                mKeyUp = false;
                mKeyDown = false;
                mbCancelEdit = false;
                bool bActions = false;
                if (!mbEdit)
                {
                    if (DoPreviewKeyDown(sender, e))
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    DataGridCell? dgc = aGrid.GetCurrentDataGridCell();
                    if (dgc != null)
                    {
                        TextBox? dg = dgc.Content as TextBox;
                        if (dg != null)
                        {
                            // Shift+Home and Shift+End are left unhandled, so the TextBox extends
                            // its own text selection.
                            if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                            {
                                if (e.Key == Key.End || e.Key == Key.Home)
                                {
                                    e.Handled = false;
                                    return;
                                }
                            }
                            switch (e.Key)
                            {
                                case Key.Home:
                                    dg.SelectionStart = 0;
                                    e.Handled = false;
                                    break;
                                case Key.End:
                                    dg.SelectionStart = dg.Text.Length - 1;
                                    e.Handled = false;
                                    break;
                                case Key.Escape:
                                    // mbCancelEdit records that Escape ended the edit. The Escape
                                    // branch below then also runs.
                                    if (mbEdit) mbCancelEdit = true;
                                    break;
                            }
                        }
                    }
                }
                if (e.Key == Key.Escape)
                {
                    // Passing true resets the picker and recomputes KatName from the stored
                    // category ID, which discards text typed into the panel.
                    ResetKategorie(true);
                    return;
                }
                else if (e.Key == Key.Delete && !mbEdit)
                {
                    // The key counts as handled whether or not Loesche agrees. Only on agreement
                    // is the delete requested through PopupClicked, and for an offline account the
                    // grid is also refreshed.
                    if (Loesche())
                    {
                        PopupClicked?.Invoke("Löschen", GetSelectedIDs());
                        if (IsOfflineKonto(mKontoID)) Refresh();
                        aGrid.Focus();
                        e.Handled = true;
                    }
                    else
                        e.Handled = true;
                }
                else if (spKat.Visibility == Visibility.Visible)
                {
                    // While the picker is open, keys stay unhandled so the panel's own controls
                    // receive them.
                    e.Handled = false;
                    return;
                }
                else if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    bool altKey = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Alt);
                    bool ctrlKey = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control);
                    // Ctrl together with Alt is treated as AltGr and ignored, so characters typed
                    // with AltGr are not taken as shortcuts.
                    bool isAltGr = altKey && ctrlKey;
                    if (isAltGr) return;
                    switch (e.Key)
                    {
                        case Key.G:
                            ToggleRead();
                            break;
                        case Key.L:
                            if (Loesche())
                            {
                                PopupClicked?.Invoke("Löschen", GetSelectedIDs());
                                aGrid.Focus();
                            }
                            break;
                        case Key.Z:
                            PopupClicked?.Invoke("zahlung", GetSelectedIDs());
                            break;
                        case Key.S:
                            PopupClicked?.Invoke("sammelzahlung", GetSelectedIDs());
                            break;
                        case Key.W:
                            // iExport is set to 2 before clipboard and export requests, so the
                            // handler of PopupClicked sees the value already in place.
                            iExport = 2;
                            PopupClicked?.Invoke("clipboard", GetSelectedIDs());
                            break;
                        case Key.E:
                            iExport = 2;
                            PopupClicked?.Invoke("export", GetSelectedIDs());
                            break;
                        case Key.NumPad0:
                        case Key.NumPad1:
                        case Key.NumPad2:
                        case Key.NumPad3:
                        case Key.NumPad4:
                        case Key.NumPad5:
                        case Key.NumPad6:
                        case Key.NumPad7:
                        case Key.NumPad8:
                        case Key.NumPad9:
                            // In the WPF Key enum NumPad0 is 74 and D0 is 34, so both digit rows
                            // give an index from 0 to 9. For example, Ctrl+3 gives 37-34=3.
                            AutoMarkierung((int)e.Key - 74);
                            break;
                        case Key.D0:
                        case Key.D1:
                        case Key.D2:
                        case Key.D3:
                        case Key.D4:
                        case Key.D5:
                        case Key.D6:
                        case Key.D7:
                        case Key.D8:
                        case Key.D9:
                            AutoMarkierung((int)e.Key - 34);
                            break;

                    }
                }
                else if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                {
                    if (!mbEdit)
                    {
                        // With Shift, only mRow is moved, clamped to 0 through Count-1. The key
                        // stays unhandled so the DataGrid extends the selection itself, and mRow
                        // follows the moving end.
                        switch (e.Key)
                        {
                            case Key.Up:
                                if (mRow > 0) mRow--;
                                break;
                            case Key.Down:
                                if (mRow < _umsaetze.Count - 1) mRow++;
                                break;
                            case Key.Home:
                                mRow = 0;
                                break;
                            case Key.End:
                                mRow = _umsaetze.Count - 1;
                                break;
                        }
                        e.Handled = false;
                    }
                }
                else if (e.Key == Key.End && !mbEdit)
                {
                    // Home and End without modifiers select the first or last item directly and
                    // scroll to it. With no items the index is out of range, and the catch ends
                    // the call.
                    aGrid.SelectedItem = aGrid.Items[_umsaetze.Count - 1];
                    aGrid.ScrollIntoView(aGrid.SelectedItem);
                    mRow = _umsaetze.Count - 1;
                    e.Handled = true;
                }
                else if (e.Key == Key.Home && !mbEdit)
                {
                    aGrid.SelectedItem = aGrid.Items[0];
                    aGrid.ScrollIntoView(aGrid.SelectedItem);
                    mRow = 0;
                    e.Handled = true;

                }
                else if (e.Key == Key.Up)
                {
                    // mKeyUp and mKeyDown tell other handlers which arrow moved the row. A running
                    // edit is finished before the selection moves.
                    mKeyUp = true;
                    if (mbEdit) FinishEditing();
                    if (mRow > 0)
                    {
                        // mDoUmsSelChanged is false only while the selection is cleared and reset,
                        // so aGrid_SelectionChanged takes its short path during that change. It is
                        // true again before scrolling.
                        mDoUmsSelChanged = false;
                        aGrid.SelectedItems.Clear();
                        mRow--;
                        aGrid.SelectedItem = aGrid.Items[mRow];
                        mDoUmsSelChanged = true;
                        aGrid.ScrollIntoView(aGrid.SelectedItem);
                        if (!mbUmsReadManual) MarkAsRead(true, false);
                        // The selection anchor is moved to the new row so that a following
                        // Shift+arrow extends from it. The key is always marked handled, which
                        // replaces the DataGrid's own arrow navigation.
                        SetSelectionAnchor();
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    mKeyDown = true;
                    if (mbEdit) FinishEditing();
                    if (mRow < _umsaetze.Count - 1)
                    {
                        mDoUmsSelChanged = false;
                        aGrid.SelectedItems.Clear();
                        mRow++;
                        aGrid.SelectedItem = aGrid.Items[mRow];
                        mDoUmsSelChanged = true;
                        aGrid.ScrollIntoView(aGrid.SelectedItem);
                        if (!mbUmsReadManual) MarkAsRead(true, false);
                        SetSelectionAnchor();
                    }
                    e.Handled = true;
                }
                else if (!mbEdit && (e.Key == Key.OemPlus || e.Key == Key.Add))
                {
                    MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                    // Plus expands and minus collapses the selected row through the same handler
                    // as the row's image, called with null arguments. Nothing happens when the row
                    // is already in the requested state.
                    if (!ums.IsExpanded) Image_PreviewMouseLeftButtonUp(null, null);
                }
                else if (!mbEdit && (e.Key == Key.OemMinus || e.Key == Key.Subtract))
                {
                    MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                    if (ums.IsExpanded) Image_PreviewMouseLeftButtonUp(null, null);
                }
                else if (e.Key == Key.Return && mbEdit)
                {
                    aGrid.CommitEdit();
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Completes the note being typed from lNotizen while a cell is in edit mode and the
        /// UmsNotizComplete option is on. Ctrl+C, Shift+Home/End and the caret, deletion and shift
        /// keys are skipped, so deleting text never triggers a new suggestion.
        /// </summary>
        private void aGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (!mbEdit) return;
            if (!MibelixOption.Flag.UmsNotizComplete) return;
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.C) return;
            }
            if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
            {
                if (e.Key == Key.End || e.Key == Key.Home)
                {
                    e.Handled = false;
                    return;
                }
            }
            switch (e.Key)
            {
                case Key.Back:
                case Key.CapsLock:
                case Key.PageUp:
                case Key.PageDown:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.Delete:
                case Key.LeftShift:
                case Key.RightShift:
                    break;
                default:
                    try
                    {
                        DataGridCell? dgc = aGrid.GetCurrentDataGridCell();
                        if (dgc != null)
                        {
                            TextBox? dg = dgc.Content as TextBox;
                            if (dg != null)
                            {
                                // Completion runs only when the caret is at the end of the text or
                                // a selection exists, so typing in the middle of a note changes
                                // nothing.
                                if (dg.CaretIndex < dg.Text.Length && dg.SelectionLength == 0)
                                {
                                    break;
                                }
                                string krit = dg.Text;
                                string alt = krit;
                                if (dg.SelectionLength == krit.Length)
                                {
                                    // keine Suche bei den Fällen, bei denen Text komplett markiert ist
                                    break;
                                }
                                else if (dg.SelectionLength != 0 || dg.SelectionStart != 0)
                                    krit = dg.Text.Substring(0, dg.SelectionStart);
                                if (!String.IsNullOrEmpty(krit))
                                {
                                    // The first pass matches case-sensitively and the first entry
                                    // in list order wins. Example: "Mie" with the entry "Miete
                                    // Mai" becomes "Miete Mai" with "te Mai" selected, so the next
                                    // typed character replaces the suggestion.
                                    for (int i = 0; i < lNotizen.Count; i++)
                                    {
                                        if (lNotizen[i].StartsWith(krit))
                                        {
                                            if (lNotizen[i] != dg.Text) dg.Text = alt + lNotizen[i].Substring(krit.Length);
                                            dg.SelectionStart = krit.Length;
                                            dg.SelectionLength = lNotizen[i].Length - krit.Length;
                                            e.Handled = true;
                                            return;
                                        }
                                    }
                                    // The second pass ignores case and keeps the typed prefix as
                                    // entered, adding only the rest of the matching entry.
                                    for (int i = 0; i < lNotizen.Count; i++)
                                    {
                                        if (lNotizen[i].ToLower().StartsWith(krit.ToLower()))
                                        {
                                            dg.Text = krit + lNotizen[i].Substring(krit.Length);
                                            dg.SelectionStart = krit.Length;
                                            dg.SelectionLength = lNotizen[i].Length - krit.Length;
                                            e.Handled = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Focuses the selected cell in display column 0 and writes it into the DataGrid's
        /// non-public _selectionAnchor field through reflection. Shift selection then starts from
        /// that row. If the field is not found, only the focus moves. Only the first such cell is
        /// used.
        /// </summary>
        private void SetSelectionAnchor()
        {
            foreach (var cell in aGrid.SelectedCells)
            {
                if (cell.Column.DisplayIndex == 0)
                {
                    DataGridCell? dgc = GetDataGridCell(cell);
                    if (dgc != null) dgc.Focus();
                    var field = typeof(System.Windows.Controls.DataGrid).GetField("_selectionAnchor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (field != null) field.SetValue(aGrid, cell);
                    break;
                }
            }
        }

        /// <summary>
        /// GetCellContent returns an element only for a realized row. That element's Parent is
        /// taken as the DataGridCell, and null is returned otherwise.
        /// </summary>
        private DataGridCell? GetDataGridCell(DataGridCellInfo cellInfo)
        {
            FrameworkElement? element = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (element != null)
            {
                return (DataGridCell?)element.Parent;
            }
            return null;
        }
        /// <summary>
        /// Hides the picker and clears its text box. When mKatCol is negative it stops there.
        /// Otherwise column 5 is set read-only again, and with ShowKat the item's KatName is
        /// rebuilt: "(Splitbuchung)" for split bookings, otherwise the name looked up by its
        /// Kategorie ID. sKategorie is cleared at the end.
        /// </summary>
        private void ResetKategorie(bool ShowKat = true)
        {
            spKat.Visibility = Visibility.Collapsed;
            txtKat.Text = "";
            if (mKatCol < 0) return;
            if (mKatCol < aGrid.Columns.Count)
                aGrid.Columns[5].IsReadOnly = true;
            // umsKat falls back to the selected item only when it is null, so an item set earlier
            // stays the target.
            if (umsKat == null) umsKat = aGrid.SelectedItem as MibelixUmsatz;
            if (umsKat != null)
            {
                if (ShowKat)
                {
                    if (umsKat.IsSplit) umsKat.KatName = "(Splitbuchung)";
                    else if (Global.gKat != null) umsKat.KatName = Global.gKat.NameByID(umsKat.Kategorie);
                }
            }
            sKategorie = "";
        }

        /// <summary>
        /// key indexes lMark, and indexes at or beyond its count are ignored. For example, Ctrl+7
        /// does nothing when lMark holds five entries.
        /// </summary>
        private void AutoMarkierung(int key)
        {
            if (key < lMark.Count)
            {
                Markieren(lMark[key]);
            }
        }

        /// <summary>
        /// Updates read status, the IsSelected flags, the sum panel or the detail panel, and
        /// unsaved note text whenever the selection changes. The empty catch swallows any failure.
        /// </summary>
        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // This short path serves the arrow-key code, which clears mDoUmsSelChanged while
                // it changes the selection. It marks read status when allowed and shows the
                // details, then returns.
                if (!mDoUmsSelChanged)
                {
                    MibelixUmsatz? ums = aGrid.SelectedItem as MibelixUmsatz;
                    if (!mbUmsReadManual)
                    {
                        if (mDoMarkAsRead) MarkAsRead(true, false);
                        ums.IsRead = 0;
                    }
                    ShowExpandableDetails(ums);
                    return;
                }
                if (!mbUmsReadManual)
                {
                    // MarkAsRead writes 0 for read. A single selection is marked when its IsRead
                    // is not 0. For several rows, marking happens if any row has IsRead 1.
                    if (aGrid.SelectedItems.Count == 1)
                    {
                        MibelixUmsatz? ums = aGrid.SelectedItem as MibelixUmsatz;
                        if (ums.IsRead != 0) MarkAsRead(true, false);
                    }
                    else
                    {
                        bool bNachfassen = false;
                        foreach (MibelixUmsatz ums in aGrid.SelectedItems)
                        {
                            if (ums.IsRead == 1)
                            {
                                bNachfassen = true;
                                break;
                            }
                        }
                        if (bNachfassen) MarkAsRead(true, false);
                    }
                }
                double Plus = 0, Minus = 0, Sum = 0;
                int cnt = 0;
                MibelixUmsatz? uSel = aGrid.SelectedItem as MibelixUmsatz;
                // Only the primary SelectedItem gets IsSelected true; all other items, including
                // further marked ones, get false.
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    if (ums == uSel) ums.IsSelected = true;
                    else ums.IsSelected = false;
                }
                // For a multi-selection, negative amounts go to Minus and the rest to Plus. For
                // example, +100, -30 and -20 give Plus 100, Minus 50, Sum 50 and the caption "3
                // markierte Umsätze". Unread rows are marked inside the same transaction.
                if (mGrid.SelectedItems.Count > 1)
                {
                    Exop_Ums_Details.CollapseOptions();
                    cnt = mGrid.SelectedItems.Count;
                    mDB.BeginTrans();
                    foreach (MibelixUmsatz ums in aGrid.SelectedItems)
                    {
                        if (ums.Betrag < 0) Minus += ums.Betrag;
                        else Plus += ums.Betrag;
                        if (!mbUmsReadManual) if (ums.IsRead == 1) MarkUmsAsRead(ums);
                    }
                    mDB.CommitTrans();
                    Minus = Math.Abs(Minus);
                    Sum = Plus - Minus;
                    string ss = cnt.ToString() + " markierte Umsätze";
                    ShowExpandableSums(ss, Plus, Minus, Sum);
                }
                else
                {
                    bExop_SumsMargin = true;
                    Exop_Sum.CollapseOptions();
                    // For a single selection, details are shown only when IsRowSelChanged confirms
                    // a row change. Otherwise the event is left unhandled.
                    if (!IsRowSelChanged(sender, e.OriginalSource as DependencyObject))
                    {
                        e.Handled = false;
                        return;
                    }
                    MibelixUmsatz? ums = aGrid.SelectedItem as MibelixUmsatz;
                    ShowExpandableDetails(ums);
                    if (mbEdit)
                    {
                        // The Notiz reached through editCellInfo.Item is compared with
                        // editUms.Notiz. If they differ, the value is copied, saved with single
                        // quotes doubled for the SQL literal, and DatenGeaendert is raised.
                        string notiz = ((MibelixUmsatz)editCellInfo.Item).Notiz;
                        if (notiz != editUms.Notiz)
                        {
                            editUms.Notiz = notiz;
                            mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                            DatenGeaendert?.Invoke();
                        }
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Flips Steuer of the primary selected item: values below 1 become 1, and every value of 1
        /// or more becomes 0 (so 2 also becomes 0). The change is written straight to the database
        /// without a transaction.
        /// </summary>
        private void ToggleSteuer()
        {
            if (aGrid.SelectedItems.Count < 1) return;
            MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
            int st = ums.Steuer;
            if (st < 1) st = 1;
            else st = 0;
            ums.Steuer = st;
            mDB.Execute("Update Umsätze set Steuer = " + st.ToString() + " where ID = " + ums.ID.ToString());

        }

        /// <summary>
        /// Within one transaction, sets LeseStatus of each selected item to 0 when bRead is true
        /// and to 1 otherwise. Items with status 2 are skipped unless bKorrekt is set, and only
        /// rows whose value changes are written.
        /// </summary>
        private void MarkAsRead(bool bRead, bool bKorrekt = false)
        {
            int i = 0; bool change = false;
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                if (!bKorrekt)
                {
                    if (ums.IsRead == 2) { continue; }
                }
                if (bRead) i = 0;
                else i = 1;
                change = change || (i != ums.IsRead);
                if (i != ums.IsRead)
                {
                    mDB.Execute("Update Umsätze set LeseStatus = " + i.ToString() + " where ID = " + ums.ID.ToString());
                    // For a PayPal account with mPayPalShort set, rows of the same KontoID whose
                    // AuftID is the negated ID get the same status.
                    if (mbPayPalKonto && mPayPalShort)
                    {
                        mDB.Execute("Update Umsätze set LeseStatus = " + i.ToString() + " where KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
                    }
                    ums.IsRead = i;
                }
            }
            mDB.CommitTrans();
            // && binds tighter than ||, so RefreshUnread fires after a change in manual read mode,
            // or whenever bKorrekt is set, even without a change.
            if (change && mbUmsReadManual || bKorrekt) RefreshUnread?.Invoke();
        }
        /// <summary>
        /// Opens no transaction of its own; in aGrid_SelectionChanged it runs inside the caller's
        /// transaction. It sets both the database value and IsRead to 0.
        /// </summary>
        private void MarkUmsAsRead(MibelixUmsatz ums)
        {
            mDB.Execute("Update Umsätze set LeseStatus = " + ((int)LeseStatus.Nichts).ToString() + " where ID = " + ums.ID.ToString());
            ums.IsRead = 0;
            if (mbPayPalKonto && mPayPalShort)
            {
                mDB.Execute("Update Umsätze set LeseStatus = " + ((int)LeseStatus.Nichts).ToString() + " where KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
            }
        }

        /// <summary>
        /// alle Umsätze einmal als gelesen kennzeichnen
        /// bei der Erst-Anzeige (mit einem Start-Button) 
        /// sowie beim Start der Umsatz-Suche
        /// </summary>
        private void MarkAllAsRead()
        {
            // The method returns without writing anything when there is no database or BeginTrans
            // fails. Only items with IsRead 1 are written, and RefreshUnread fires only if at
            // least one was.
            if (mDB == null) return;
            if (!mDB.BeginTrans()) return;
            bool bMarked = false;
            foreach (MibelixUmsatz ums in _umsaetze)
            {
                if (ums.IsRead == 1)
                {
                    bMarked = true;
                    mDB.Execute("Update Umsätze set LeseStatus = " + ((int)LeseStatus.Nichts).ToString() + " where ID = " + ums.ID.ToString());
                    if (mbPayPalKonto && mPayPalShort)
                    {
                        // Here the linked PayPal rows are matched by the negated ID in AuftID
                        // alone, without a KontoID condition.
                        mDB.Execute("Update Umsätze set LeseStatus = " + ((int)LeseStatus.Nichts).ToString() + " where AuftID = -" + ums.ID.ToString());
                    }
                }
            }
            mDB.CommitTrans();
            if (bMarked) RefreshUnread?.Invoke();
        }

        /// <summary>
        /// Umsatz in die Auswertung einbeziehen
        /// </summary>
        /// <param name="bActivate">true==>aufnehmen false==>abwählen</param>
        private void ActivateAuswertung(bool bActivate)
        {
            // Every selected item gets IsAuswertung set, and AuswDatum is set to its Buchungsdatum
            // or to an empty string. All writes share one transaction, and DatenGeaendert is
            // raised once afterwards, even when nothing is selected.
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                ums.IsAuswertung = bActivate;
                if (bActivate)
                    mDB.Execute("Update Umsätze set AuswDatum = " + ums.Buchungsdatum + " where ID = " + ums.ID.ToString());
                else
                    mDB.Execute("Update Umsätze set AuswDatum = '' where ID = " + ums.ID.ToString());
            }
            mDB.CommitTrans();
            DatenGeaendert?.Invoke();
        }

        /// <summary>
        /// zum einfacheren Zuordnen der Kategorie zum 
        /// gelesenen Umsatz, falls Spalte Kategorie selektiert 
        /// wird, öffnet sich ein popUp
        /// </summary>
        /// <returns></returns>
        private bool IsKatColumn()
        {

            // The column is recognized by its header text, so a different header text makes this
            // false. With no current column it is also false.
            DataGridColumn? dgc = aGrid.CurrentCell.Column;
            if (dgc != null) return dgc.Header.ToString() == "Kategorie";
            else
                return false;
        }
        /// <summary>
        /// Opens the category picker for the selected item. The panel is placed next to the
        /// category cell, on whichever side of the cell has more room. Its current category is
        /// preselected, and the text box is focused for typing.
        /// </summary>
        private void ShowKategorie(bool bPopup = false)
        {
            if (spKat.Visibility == Visibility.Visible) return;
            MibelixUmsatz? ums = (MibelixUmsatz?)aGrid.SelectedItem;
            if (ums == null) return;
            if (bPopup)
            {
                // In popup mode the layout is updated first so GetCell can find the cell at mRow
                // and mKatCol. Otherwise the current cell is used.
                mGrid.UpdateLayout();
                mDGC = GetCell(aGrid, mRow, mKatCol);
            }
            else mDGC = aGrid.GetCurrentDataGridCell();
            if (mDGC == null) return;
            ContentPresenter? dg = mDGC.Content as ContentPresenter;
            MibelixUmsatz? u;
            if (dg == null) u = aGrid.SelectedItems[0] as MibelixUmsatz;
            else u = dg.Content as MibelixUmsatz;
            // Split bookings get no picker. The old ID, full name and name are kept in the Old
            // fields before the panel opens.
            if (u.KatName == "(Splitbuchung)") return;
            OldKategorie = u.Kategorie;
            OldKatFullName = u.KatFullName;
            OldKatName = u.KatName;
            GetPosition();
            // The screen position is divided by Global.dpi to match the units of mTop, mLeft and
            // mBottom from GetPosition. For example, with mBottom 800, the cell at 300 and a grid
            // 600 high, 500 > 300, so the panel opens below the cell.
            Point p = mDGC.PointToScreen(new Point(0, 0));
            double dKatHohe = 0;
            if (mBottom - p.Y / Global.dpi > aGrid.ActualHeight / 2)
            {
                spKat.Margin = new Thickness(p.X / Global.dpi - mLeft, p.Y / Global.dpi - mTop, 0, 20);
                dKatHohe = aGrid.ActualHeight - (p.Y / Global.dpi - mTop - 20);
                popUp.Placement = PlacementMode.Bottom;
            }
            else
            {
                spKat.Margin = new Thickness(p.X / Global.dpi - mLeft, 30, 0, mBottom - p.Y / Global.dpi);
                dKatHohe = aGrid.ActualHeight - (mBottom - p.Y / Global.dpi - 30);
                popUp.Placement = PlacementMode.Top;
            }
            // Without Kostenstelle, the third row of rdc collapses to 0 when less than 250 units
            // of height remain and is 50 otherwise.
            if (!mHasKostenstelle && rdc.Count > 2)
            {
                if (dKatHohe < 250)
                    rdc.ElementAt(2).Height = new GridLength(0);
                else
                    rdc.ElementAt(2).Height = new GridLength(50);
            }
            // With UmsKatNurEinAusZeigen the picker list is limited by the sign of the amount, and
            // an amount of zero counts as income.
            if (MibelixOption.Flag.UmsKatNurEinAusZeigen) 
                grdKat.InitEinAus(Global.gKat,eKategorieModus.Auswahl, true, u.Betrag >= 0);
            spKat.Visibility = Visibility.Visible;
            // The lookup uses the selected item ums, not u. If the ID is unknown, the item's own
            // ID and name are shown and mbHideKat is set.
            KategorieDaten kd = Global.gKat.ItemById(ums.Kategorie);
            if (kd != null)
            {
                grdKat.SelectKategorie( kd.ID);
                txtKat.Text = kd.Name;
                _KatID = kd.ID;
            }
            else
            {
                grdKat.SelectKategorie(ums.Kategorie);
                txtKat.Text = ums.KatName;
                mbHideKat = true;
                _KatID = ums.Kategorie;
            }
            // The whole name is selected and focused, so typing replaces it.
            txtKat.SelectAll();
            txtKat.Focus();
            SelectKostenstelle();
        }
        /// <summary>
        /// Only the first selected item is looked at, because the loop always breaks after one
        /// pass. An ID of 0 selects index 0, and an ID with no matching entry keeps the previous
        /// selection and mKostenstelle. mKostenstelleFilled is false only while the combo box is
        /// being set.
        /// </summary>
        private void SelectKostenstelle()
        {
            mKostenstelleFilled = false;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                if (ums.Kostenstelle == 0)
                {
                    cboKostenstelle.SelectedIndex = 0;
                    mKostenstelle = 0;
                }
                else
                {
                    foreach (object k in cboKostenstelle.Items)
                    {
                        if (((MibelixKostenstelle)k).ID == ums.Kostenstelle)
                        {
                            cboKostenstelle.SelectedItem = k;
                            mKostenstelle = ums.Kostenstelle;
                            break;
                        }
                    }

                }

                break;
            }
            mKostenstelleFilled = true;
        }
        /// <summary>
        /// mbHideKat is cleared and the grid made editable before the picker opens.
        /// </summary>
        private void KatZuweisen(bool bPopup = false)
        {
            mbHideKat = false;
            aGrid.IsReadOnly = false;
            ShowKategorie(bPopup);
        }
        /// <summary>
        /// Stores the control's screen position in Global.dpi units. mTop is lifted by
        /// MinRowHeight, and mBottom adds that height back, so mBottom is the control's real
        /// bottom. Example: screen Y 200, dpi factor 1, MinRowHeight 20 and height 500 give mTop
        /// 180 and mBottom 700.
        /// </summary>
        private void GetPosition()
        {
            Point p = this.PointToScreen(new Point(0, 0));
            mTop = p.Y / Global.dpi - aGrid.MinRowHeight;
            mLeft = p.X / Global.dpi;
            mBottom = this.ActualHeight + mTop + aGrid.MinRowHeight;
        }
    }
}
