/*
 * Holds the editing and selection helpers for a grid of MibelixUmsatz rows. They order the
 * selected rows by the active sort column, open a row's attached file, find a column header in the
 * visual tree, remove counter-bookings and split bookings, mark an account's rows as read, and
 * save note edits. Each change is written to the database through mDB with SQL, copied onto the
 * in-memory MibelixUmsatz objects, and then announced through DatenGeaendert, PopupClicked or
 * RefreshUnread. SelectedRows uses the iExport counter to choose between a sorted export list and
 * the raw selection, so the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Procs;
using System.Windows.Threading;
using System.Data;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaction logic for MibelixUmsGrid_Detail
    /// </summary>
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        /// <summary>
        /// Copies mGrid's selection into a new list and orders it the way the grid is sorted:
        /// mbColSortAsc gives the direction and the text of mCol.Header picks the key. mCol and its
        /// Header must be set before this runs, because ToString is called on the header.
        /// </summary>
        private List<MibelixUmsatz> GetSortedUms()
        {
            List<MibelixUmsatz> cList = new List<MibelixUmsatz>();
            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                cList.Add(ums);
            }
            // LINQ OrderBy is stable, so this account ordering survives the column sort below only
            // as a final tie-breaker. For example, two rows with the same BuchungsID from accounts
            // 2 and 1 come out as 1, 2.
            if (MibelixOption.Flag.UmsSortKonto) cList = cList.OrderBy(si => si.KontoID).ToList();
            // Every named column except Buchung uses BuchungsID as a secondary key, so rows with
            // equal column values still come out in a fixed order. A header text that matches no
            // case falls back to BuchungsID alone.
            if (mbColSortAsc)
            {
                switch (mCol.Header.ToString())
                {
                    case "Buchung":
                        cList = cList.OrderBy(si => si.BuchungsID).ToList();
                        break;
                    case "Wert":
                        // Rows with the same value date are ordered by BuchungsID, so a value date
                        // shared by bookings "B7" and "B3" gives B3 before B7.
                        cList = cList.OrderBy(si => si.Wertstellungsdatum).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Kategorie":
                        cList = cList.OrderBy(si => si.KatName).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Name":
                        cList = cList.OrderBy(si => si.Name).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Verwendungszweck":
                        cList = cList.OrderBy(si => si.Verwendungszweck).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Notiz":
                        cList = cList.OrderBy(si => si.Notiz).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Betrag":
                        cList = cList.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    // The Soll and Haben columns sort by the same Betrag value as the Betrag
                    // column.
                    case "Soll":
                        cList = cList.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Haben":
                        cList = cList.OrderBy(si => si.Betrag).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Gebühr":
                        cList = cList.OrderBy(si => si.Gebuehr).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Saldo":
                        cList = cList.OrderBy(si => si.Saldo).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Buchungstext":
                        cList = cList.OrderBy(si => si.Buchungstext).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "IBAN":
                        cList = cList.OrderBy(si => si.Kontonummer).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "BIC":
                        cList = cList.OrderBy(si => si.BLZ_Konto).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Primanota":
                        cList = cList.OrderBy(si => si.Primanota).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "EndToEndID":
                        cList = cList.OrderBy(si => si.EndToEndID).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Kostenstelle":
                        cList = cList.OrderBy(si => si.Kostenstelle).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    case "Steuer":
                        cList = cList.OrderBy(si => si.Steuer).ThenBy(si => si.BuchungsID).ToList();
                        break;
                    default:
                        cList = cList.OrderBy(si => si.BuchungsID).ToList();
                        break;
                }
            }
            else
            {
                // Mirrors the ascending switch case for case, with ThenByDescending, so ties on
                // the main key are reversed as well.
                switch (mCol.Header.ToString())
                {
                    case "Buchung":
                        cList = cList.OrderByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Wert":
                        cList = cList.OrderByDescending(si => si.Wertstellungsdatum).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Kategorie":
                        cList = cList.OrderByDescending(si => si.KatName).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Name":
                        cList = cList.OrderByDescending(si => si.Name).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Verwendungszweck":
                        cList = cList.OrderByDescending(si => si.Verwendungszweck).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Notiz":
                        cList = cList.OrderByDescending(si => si.Notiz).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Betrag":
                        cList = cList.OrderByDescending(si => si.Betrag).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Soll":
                        cList = cList.OrderByDescending(si => si.Betrag).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Haben":
                        cList = cList.OrderByDescending(si => si.Betrag).ThenByDescending (si => si.BuchungsID).ToList();
                        break;
                    case "Gebühr":
                        cList = cList.OrderByDescending(si => si.Gebuehr).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Saldo":
                        cList = cList.OrderByDescending(si => si.Saldo).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Buchungstext":
                        cList = cList.OrderByDescending(si => si.Buchungstext).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "IBAN":
                        cList = cList.OrderByDescending(si => si.Kontonummer).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "BIC":
                        cList = cList.OrderByDescending(si => si.BLZ_Konto).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Primanota":
                        cList = cList.OrderByDescending(si => si.Primanota).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "EndToEndID":
                        cList = cList.OrderByDescending(si => si.EndToEndID).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Kostenstelle":
                        cList = cList.OrderByDescending(si => si.Kostenstelle).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    case "Steuer":
                        cList = cList.OrderByDescending(si => si.Steuer).ThenByDescending(si => si.BuchungsID).ToList();
                        break;
                    default:
                        cList = cList.OrderByDescending(si => si.BuchungsID).ToList();
                        break;
                }
            }
            return cList;
        }

        /// <summary>
        /// Opens the file attached to the first selected row of aGrid. It returns without a message
        /// when nothing is selected or the row has no Datei.
        /// </summary>
        private void ShowFile()
        {
            try
            {
                if (aGrid.SelectedItems.Count < 1) return;
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItems[0];
                if (String.IsNullOrEmpty(ums.Datei)) return;

                // A stored Datei value is resolved against UmsRootPath, so the stored value can be
                // relative to that root.
                string cFile = MibelixOption.GetFullPath(UmsRootPath, ums.Datei);

                // UseShellExecute = true makes the operating system open the path with its
                // associated program instead of starting it as an executable.
                Process.Start(new ProcessStartInfo(cFile) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or a missing program association, is shown
                // to the user and not rethrown.
                MessageBox.Show(ex.Message, "Fehler beim Öfnen der Datei");
            }
        }


        /// <summary>
        /// Walks the visual tree under parent depth first and returns the first
        /// DataGridColumnHeader whose Content equals header, or null when none is found. A header
        /// whose column is not realized in the tree is therefore not found. header must not be
        /// null, because Equals is called on it.
        /// </summary>
        private DataGridColumnHeader GetColumnHeaderFromColumn(DependencyObject parent, object header)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject currChild = VisualTreeHelper.GetChild(parent, i);
                if (currChild != null)
                {
                    // A header element is only compared and never searched further; every other
                    // child is searched recursively.
                    if (currChild is DataGridColumnHeader)
                    {
                        DataGridColumnHeader spe = currChild as DataGridColumnHeader;
                        if (header.Equals(spe.Content))
                        {
                            return (spe);
                        }
                    }
                    else
                    {
                        DataGridColumnHeader headerLookupResult = GetColumnHeaderFromColumn(currChild, header);

                        if (headerLookupResult != null)
                        {
                            return (headerLookupResult);
                        }
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Removes the link from the selected row to its counter-booking and, once the user
        /// confirms, deletes the counter-booking itself and recalculates the balances of that
        /// booking's account. Nothing happens unless SucheUmsatz returns true for the row's ID and
        /// the row has a non-zero UmbID.
        /// </summary>
        private void DelUmbuchung()
        {
            try
            {
                int iKontoID = 0;
                MibelixUmsatz ums1 = (MibelixUmsatz)aGrid.SelectedItem;
                if (SucheUmsatz(ums1.ID))
                {
                    if (ums1.UmbID != 0)
                    {
                        MessageBoxResult res1 = System.Windows.MessageBox.Show("Möchten Sie die zugehörige Gegenbuchung löschen ? ", "Gegenbuchung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (res1 == MessageBoxResult.Yes)
                        {
                            // The counter-booking's ID must be copied before UmbID is cleared on
                            // the next line, or the lookup below would search for ID 0.
                            int ID = ums1.UmbID;
                            ums1.UmbID = 0;
                            // The link is cleared in three places: on the object, in the table by
                            // SQL, and in mRS, whose change is then saved with Update.
                            mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + ums1.ID.ToString());
                            mRS.SetLong("UmbID", 0);
                            mRS.Update();
                            using (RecordSet rs0 = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), mDB))
                            {
                                rs0.MoveFirst();
                                if (!rs0.EOF)
                                {
                                    // KontoID is read before Delete, because the record's values
                                    // are gone afterwards and the balance recalculation needs that
                                    // account.
                                    iKontoID = rs0.GetLong("KontoID");
                                    rs0.Delete(true);
                                    MibelixProcs.UmsBerechneSaldoAb(iKontoID, mDB, "");
                                }
                            }
                            // The change events and the confirmation run even when no record with
                            // the stored ID was found, in which case nothing was deleted.
                            DatenGeaendert?.Invoke();
                            PopupClicked?.Invoke("delumb", GetSelectedIDs());
                            MessageBoxResult res13 = System.Windows.MessageBox.Show("Die Gegenbuchung wurde gelöscht.", "Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one caused by having no selected row, is shown with its
                // full text.
                MessageBoxResult res1 = System.Windows.MessageBox.Show(FEHLER + ex.ToString(), "Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears only the link from the selected row to its counter-booking and leaves the
        /// counter-booking record in place. Unlike DelUmbuchung, it asks for no confirmation and
        /// raises no PopupClicked. The other record's own UmbID is not touched here.
        /// </summary>
        private void DelUmbuchungId()
        {
            try
            {
                MibelixUmsatz ums1 = (MibelixUmsatz)aGrid.SelectedItem;
                if (SucheUmsatz(ums1.ID))
                {
                    if (ums1.UmbID != 0)
                    {
                        ums1.UmbID = 0;
                        mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + ums1.ID.ToString());
                        mRS.SetLong("UmbID", 0);
                        mRS.Update();
                        DatenGeaendert?.Invoke();
                        MessageBoxResult res13 = System.Windows.MessageBox.Show("Die gegenbuchung wurde gelöscht", "Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxResult res1 = System.Windows.MessageBox.Show(FEHLER + ex.ToString(), "Verknüpfung zu Gegenbuchung löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// After one confirmation, removes the split lines of every selected row that is split and
        /// turns those rows back into ordinary rows. Rows that are not split are skipped, and
        /// DatenGeaendert fires once after the loop.
        /// </summary>
        private void DeleteSplibuchungen()
        {
            string cQu = "";
            if (aGrid.SelectedItems.Count == 0) return;
            // The wording of the question depends on whether one row or several rows are selected.
            if (aGrid.SelectedItems.Count == 1) cQu = "Möchten Sie alle Splittbuchungen den markierten Umsatz löschen?";
            else cQu = "Möchten Sie alle Splittbuchungen die markierte Umsätze löschen?";
            MessageBoxResult res = MessageBox.Show(cQu, "Splittbuchungen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                foreach (MibelixUmsatz ums in aGrid.SelectedItems)
                {
                    if (ums.IsSplit)
                    {
                        // Split lines are found by account and BuchungsID, and only entries of
                        // type Aufteilung are deleted. Single quotes in BuchungsID are doubled,
                        // and a null BuchungsID is treated as empty.
                        cQu = "Delete from UmsZusatz where KontoID = " + ums.KontoID.ToString() + " and BuchungsID = '" + (ums.BuchungsID ?? "").Replace("'", "''") + "' AND Typ = " + ((int)UmsZusatzTyp.Aufteilung).ToString();
                        mDB.Execute(cQu);
                        // "& ~" clears only the _Split bit and keeps every other EditStatus flag.
                        // The same value is then written to the table and to the object.
                        int iStatus = ums.EditStatus & ~(int)UmsEditStatus._Split;
                        cQu = "Update Umsätze set editstatus =" + iStatus.ToString() + " where ID = " + ums.ID.ToString();
                        mDB.Execute(cQu);
                        ums.EditStatus = iStatus;
                        ums.SplitBuchungen = new List<MibelixSplitBuchung>();
                        ums.IsSplit = false;
                        ums.VisIsSplit = Visibility.Collapsed;
                        // With the split gone, the category name and details are shown again from
                        // the row's own Kategorie.
                        ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                        ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                        ums.ShowDetails = true;
                        ums.VisShowDetails = Visibility.Visible;
                        ums.IsNotEmpty = true;
                    }
                }
                DatenGeaendert?.Invoke();
            }
        }

        /// <summary>
        /// Asks for confirmation and then sets LeseStatus to Nichts on every row of account
        /// mKontoID that is Neu or Verändert. Afterwards it updates the shown rows and raises
        /// RefreshUnread.
        /// </summary>
        private void UmsReadKonto()
        {
            string cQu = "";
            foreach (KontoDaten daten in mKontoliste)
            {
                // The account is shown by its name, or by its number when the name is empty. If no
                // entry matches, the question shows an empty name; if several match, the last one
                // is used.
                if (daten.KontoID == mKontoID)
                {
                    if (String.IsNullOrEmpty(daten.KontoName)) cQu = daten.KontoNummer;
                    else cQu = daten.KontoName;
                }
            }
            MessageBoxResult res = System.Windows.MessageBox.Show("Möchten Sie alle Umsätze des Kontos " + cQu + " als gelesen markieren?", "", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                int isRead = 0;
                cQu = "SELECT * FROM Umsätze WHERE KontoId = " + mKontoID.ToString() + " AND(LeseStatus = " + ((int)LeseStatus.Neu).ToString() + " OR LeseStatus = " + ((int)LeseStatus.Verändert).ToString() + ")";
                // The changes to the record set, its Update and its Close all happen between
                // BeginTrans and CommitTrans.
                mDB.BeginTrans();
                RecordSet rs = new RecordSet(cQu, mDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    rs.SetLong("LeseStatus", (int)LeseStatus.Nichts);
                    rs.MoveNext();
                }
                rs.Update();
                rs.Close();
                mDB.CommitTrans();

                // Each shown row with a positive IsRead is set to isRead, which is 0, so the grid
                // matches the table without being reloaded.
                foreach (MibelixUmsatz ums in aGrid.Items)
                {
                    if (ums.IsRead > 0)
                    {
                        ums.IsRead = isRead;
                    }
                }
                RefreshUnread?.Invoke();
            }
        }

        /// <summary>
        /// When iExport is 1, returns the IDs of the selected rows in the order given by
        /// GetSortedUms and resets iExport to 0. Otherwise it counts iExport down if it is above 1
        /// and returns the raw selection. For example, with iExport at 3 the first two calls return
        /// the raw selection and the third returns the sorted list.
        /// </summary>
        public override List<int> SelectedRows
        {
            get
            {
                List<int> list = new List<int>();
                if (iExport == 1)
                {
                    List<MibelixUmsatz> cList = GetSortedUms();
                    foreach (MibelixUmsatz ums in cList)
                    {
                        list.Add(ums.ID);
                    }
                    iExport = 0;

                }
                else
                {
                    if (iExport > 1) iExport--;
                    // An extra row (IsZusatz) is reported by its UmsID, which is the ID of the
                    // transaction it belongs to. If a transaction and its extra row are both
                    // selected, the same ID can appear twice.
                    foreach (MibelixUmsatz ums in mGrid.SelectedItems)
                    {
                        if (ums.IsZusatz) list.Add(ums.UmsID);
                        else list.Add(ums.ID);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns a new list with the rows of mGrid's selection in selection order and without
        /// sorting, so callers can change the list without affecting the grid.
        /// </summary>
        public List<MibelixUmsatz> SelectedItems
        {
            get
            {
                List<MibelixUmsatz> list = new List<MibelixUmsatz>();
                foreach (MibelixUmsatz ums in mGrid.SelectedItems)
                {
                    list.Add(ums);
                }
                return list;
            }
        }

        /// <summary>
        /// Saves an edited note when a cell edit ends. It then reopens editing on the newly
        /// selected row when the edit ended through arrow-key navigation.
        /// </summary>
        private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Edits that did not start while mbEdit was set are always rejected.
            if (!mbEdit)
            {
                e.Cancel = true;
                return;
            }
            // The editing element is expected to be a TextBox. The note is saved only when its
            // text differs from mEditTextOld and the edit was not cancelled through mbCancelEdit.
            TextBox txtEdit = e.EditingElement as TextBox;
            if (txtEdit.Text != mEditTextOld)
            {
                if (!mbCancelEdit)
                {
                    editUms.Notiz = txtEdit.Text;
                    // Single quotes are doubled so that a note such as "Peter's" stays one SQL
                    // literal.
                    mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                    DatenGeaendert?.Invoke();
                    // lNotizen gains each distinct note text only once.
                    if(!lNotizen.Contains(editUms.Notiz)) lNotizen.Add(editUms.Notiz);
                }
            }
            mbEdit = false;
            // mKeyDown and mKeyUp mark that the edit ended by moving up or down. In that case
            // editing resumes on the row that is now selected, and both flags are then cleared.
            if (mKeyDown || mKeyUp)
            {
                if(editColumn != null)
                {
                    editUms = (MibelixUmsatz)aGrid.SelectedItem;
                    mEditTextOld = editUms.Notiz;
                    aGrid.BeginEdit();
                    // The row and column display index of the new edit are stored in mEditRow and
                    // mEditCol.
                    mEditRow = mRow;
                    mEditCol = aGrid.CurrentColumn.DisplayIndex;
                    mbEdit = true;
                }
                mKeyDown = false;
                mKeyUp = false;
            }
            mEditTextOld = "";

        }
    }

}
