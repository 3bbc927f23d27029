/*
 * Handles the category, cost-centre and context-menu actions on a grid of transactions
 * (MibelixUmsatz rows). A click in the category grid or the category list popup sets mKategorie,
 * and UpdateKategorie then writes it to every selected row, to the database and to the cached
 * _umsaetzeKomplett list. ShowPopup builds a context menu from the current selection, the archive
 * state and option permissions. Each menu item carries a string key that comes back to
 * Popup_Clicked, which either runs the action here (marking, deleting, categories, read state) or
 * passes the key and the selected IDs on through the PopupClicked event. ShowPopup fills
 * msSchnellSuche and msSchnellSucheAlle, which the "schnellsuche" and "strgc" keys read later, and
 * iExport only holds a nonzero value while a key is being passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.WpfControls;


namespace Mibelix.Syleno.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        // Grid-Events 

        private void grdKat_GridClicked(int Row, int ID)
        {
            // ID becomes the category for every selected row; bReg says whether the last selected
            // row had no category before (0 or -1).
            mKategorie = ID;
            bool bReg = UpdateKategorie();
            ResetKategorie(false);

            // focus verlieren, -> rote Markierung verschwindet
            mbHideKat = true;
            aGrid.Focus();
            // The rule assistant is started automatically only when the option flag is set, a real
            // category was chosen (ID is not 0), and the last processed row had no category
            // before.
            if (bReg && MibelixOption.Flag.UmsRegelAssAuto && ID != 0)
            { 
                // mbAutoRegel is true only while the PopupClicked handlers run synchronously, and
                // it is reset right after, even when the event was not raised.
                mbAutoRegel = true;
                PopupClicked?.Invoke("regel_ass", GetSelectedIDs());
            }
            mbAutoRegel = false;
        }


        /// <summary>
        /// Appends a category row and returns its new ID, which is one above the current maximum
        /// (e.g. max ID 41 gives 42). On any exception it shows the error and returns iKatID, so
        /// the caller always gets an ID it can use.
        /// </summary>
        int SaveKategorie(string sKat, bool bEIn, int iKatID)
        {
            try
            {
                int maxKat = mDB.GetMax("ID", "Kategorien") + 1;
                // The recordset is opened on this query only as the base for AddNew; the new row
                // is written by Update, and using disposes the recordset afterwards.
                using (RecordSet rsKat = new RecordSet("Select * from Kategorien where ID = 0", mDB))
                {
                    rsKat.AddNew();
                    rsKat.SetLong("ID", maxKat);
                    rsKat.SetValue("Kategorie", sKat);
                    rsKat.SetBool("Einnahmen", bEIn);
                    rsKat.Update();
                }
                return maxKat;
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "Kategorie speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                // Falls back to the ID the caller passed in, so a failed insert leaves the
                // caller's category unchanged.
                return iKatID;
            }
        }



        /// <summary>
        /// Writes the category to every selected row, both in memory and in the database. If
        /// mKategorie is 0, each row gets -1 when its Betrag is negative and 0 otherwise (e.g.
        /// -12.50 gives -1, 30 gives 0); if not, every row gets mKategorie. The return value
        /// reflects only the last row in SelectedItems and is false when nothing is selected.
        /// </summary>
        private bool UpdateKategorie()
        {
            bool bReg = false;
            int iKat = mKategorie;

            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                // iKat is recomputed for each row only in the zero case, so a nonzero mKategorie
                // stays the same for all rows.
                if (mKategorie == 0)
                {
                    iKat = ums.Betrag < 0 ? -1 : 0;
                }
                // bReg is overwritten on each pass instead of accumulated.
                bReg = ums.Kategorie == 0 || ums.Kategorie == -1;
                // Split parts (IsZusatz) are stored in UmsZusatz and cached inside their parent's
                // SplitBuchungen. Ordinary rows are stored in Umsätze and cached directly in
                // _umsaetzeKomplett.
                if (ums.IsZusatz)
                {
                    ums.Kategorie = iKat;
                    // Names are looked up after the ID is assigned, so they always match the new
                    // category.
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mDB.Execute("Update UmsZusatz set Kategorie = " + iKat.ToString() + " where ID = " + ums.ID.ToString());
                    UpdateKomplettZusatz(ums);
                }
                else
                {
                    ums.Kategorie = iKat;
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mDB.Execute("Update Umsätze set Kategorie = " + iKat.ToString() + " where ID = " + ums.ID.ToString());
                    UpdateKomplett(ums);
                }
            }
            // Raised once after the loop, even when no row was selected.
            DatenGeaendert?.Invoke();
            return bReg;
        }
        
        /// <summary>
        /// Replaces the first cached entry whose ID matches with the edited object. If no entry
        /// matches, the list stays unchanged.
        /// </summary>
        void UpdateKomplett(MibelixUmsatz ums)
        {
            for (int i = 0; i < _umsaetzeKomplett.Count; i++)
            {
                MibelixUmsatz ums1 = _umsaetzeKomplett[i]; 
                if (ums1.ID == ums.ID)
                {
                    _umsaetzeKomplett[i] = ums;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Searches the split bookings of every split row for the matching ID and copies only
        /// Kategorie and KatName; KatFullName is not carried over.
        /// </summary>
        void UpdateKomplettZusatz(MibelixUmsatz ums)
        {
            for (int i = 0; i < _umsaetzeKomplett.Count; i++)
            {
                MibelixUmsatz ums1 = _umsaetzeKomplett[i];
                if (ums1.IsSplit)
                {
                    for (int j = 0; j < ums1.SplitBuchungen.Count; j++)
                    {
                        MibelixSplitBuchung sp = ums1.SplitBuchungen[j];
                        if (sp.ID == ums.ID)
                        {
                            sp.Kategorie = ums.Kategorie;
                            sp.KatName = ums.KatName;
                            // This break only ends the search inside the current split row; the
                            // outer loop still goes on through all rows.
                            break;
                        }
                    }
                }
            }
        }

        private void cboKostenstelle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mKostenstelleFilled) return; // only for user interaction
            // Kostenstelle für alle markierten Umsätze setzen

            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                // The same selected cost centre is applied to each row, and mKostenstelle ends up
                // holding its ID.
                MibelixKostenstelle ks = cboKostenstelle.SelectedItem as MibelixKostenstelle;
                ums.Kostenstelle = ks.ID;
                mKostenstelle = ks.ID;
                mDB.Execute("Update Umsätze set Kostenstelle = " + ks.ID.ToString() + " where ID = " + ums.ID.ToString());
            }
            // Raised even when no row is selected.
            DatenGeaendert?.Invoke();
        }

        #region ---------------------------------------------  Popup

        private void lstPopup_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowNewKat();
        }

        /// <summary>
        /// Applies the selected popup entry, then always hides the list and resets the category
        /// input, even when no entry was selected.
        /// </summary>
        void ShowNewKat()
        {
            bool bFocusHandled = false;
            SelectEntry(ref bFocusHandled);
            lstPopup.Visibility = Visibility.Hidden;
            ResetKategorie(false);
        }

        /// <summary>
        /// Does nothing when no entry is selected. Otherwise it writes the entry's KatId to all
        /// selected rows, closes the popup and leaves edit mode. The return value of
        /// UpdateKategorie is ignored here, so unlike a grid click this path never starts the rule
        /// assistant.
        /// </summary>
        void SelectEntry(ref bool FocusHandled)
        {
            Entry e = (Entry)lstPopup.SelectedItem;
            if (e != null)
            {
                mKategorie = e.KatId;

                UpdateKategorie();


                popUp.IsOpen = false;
                mbEdit = false;
                mGrid.IsReadOnly = false;
            }
        }

        /// <summary>
        /// Builds the context menu and opens it. It returns without a menu in edit mode, with no
        /// selection, or when rows are under 5 units high. Every single-row item uses the first
        /// selected row. bBPD is reused for several permissions, so each item's enabled state
        /// depends on the latest assignment above it. bMehr only removes the delete item.
        /// </summary>
        void ShowPopup(bool bMehr)
        {
            if (mbEdit) return; // Kodierung im 'edit-modus' nicht erlauben

            if (aGrid.SelectedItems.Count < 1) return;

            MibelixContextMenu cxm = new MibelixContextMenu(new MibelixContextMenu.PopupClickEvent(Popup_Clicked));

            bool bEindeutig = false;
            bool bSwift = false;
            bool bUndo = false;
            bool bUmb = false;

            bool bBPD = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.umsexport);

            MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItems[0];
            int iCount = aGrid.SelectedItems.Count;
            if (aGrid.RowHeight < 5)
            {
                return; // invisible row -> no menu
            }
            MenuItem miCol;

            // The quick-search text is computed only when msSchnellSuche is empty; otherwise the
            // earlier text is kept. Its source depends on the current cell's column header: the
            // purpose text, the category name, or else the cell tooltip.
            if (string.IsNullOrEmpty(msSchnellSuche))
            {
                DataGridCell cell = mGrid.GetCurrentDataGridCell();
                if (cell != null)
                {
                    switch (cell.Column.Header.ToString())
                    {
                        case "Verwendungszweck":
                            msSchnellSucheAlle = ums.Verwendungszweck;
                            break;
                        case "Kategorie":
                            msSchnellSucheAlle = ums.KatName;
                            break;
                        default:
                            if (cell.ToolTip != null)
                            {
                                msSchnellSucheAlle = cell.ToolTip.ToString();
                            }
                            else
                            {
                                msSchnellSucheAlle = "";
                            }
                            break;
                    }
                    // Only the menu label is cut to 25 characters (e.g. a 40-character purpose
                    // shows its first 25); msSchnellSucheAlle keeps the full text for the copy
                    // action.
                    if (msSchnellSucheAlle.Length > 25)
                    {
                        msSchnellSuche = msSchnellSucheAlle.Substring(0, 25);
                    }
                    else msSchnellSuche = msSchnellSucheAlle;
                }
                else
                {
                    msSchnellSucheAlle = "";
                    msSchnellSuche = "";
                }
            }

            // bEindeutig is true only outside the archive with exactly one row selected. In the
            // archive it stays false, which hides every single-row item.
            if (!mbArchiv) bEindeutig = aGrid.SelectedItems.Count < 2;
            if (bEindeutig)
            {
                bUmb = ums.UmbID > 0;  // Gegenbuchung vorhanden

                // GV codes "005" and "105" switch on the Lastschrift items in the section below.
                bSwift = ums.GVCode == "005" || ums.GVCode == "105";
                // An IsRead value of 2 offers the "korrektur" item, which Popup_Clicked maps to
                // MarkAsRead(true, true).
                bUndo = ums.IsRead == 2;
            }

            // When the lowest bit of Flags is set, the menu offers removing the mark. The
            // "lastmark" key then calls Markieren(0), which clears all of Flags.
            if ((ums.Flags & 1) == 1)
            {
                cxm.AddMenu("Markierung der Lastschrift entfernen", "lastmark");
                cxm.AddSeparator();
            }
            if (bUndo)
            {
                cxm.AddMenu("Korrekturbuchung als gelesen markieren", "korrektur");
                cxm.AddSeparator();
            }

            miCol = cxm.AddMenu((iCount > 1 ? "Umsätze markieren" : "Umsatz markieren"), "marktop");
            AddColorItems(cxm, miCol, bBPD);
            if (bEindeutig)
            {
                cxm.AddMenu("Ändern / Details anzeigen", "Details", "Strg+Ä");
                cxm.AddSeparator();

                if (bSwift)
                {
                    // From here on, bBPD holds the diflastsw permission, which enables or greys
                    // out the Lastschrift items.
                    bBPD = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.diflastsw);
                    if (ums.GVCode == "105")
                    {
                        // For GV code 105 only HKDSW is offered. Other codes prefer HKLSW and fall
                        // back to HKDSW. If the bank allows neither, no such item appears.
                        if (Global.BPD.GVs.IsAllowed("HKDSW")) cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bBPD);
                    }
                    else
                    {
                        if (Global.BPD.GVs.IsAllowed("HKLSW")) cxm.AddMenu("Lastschrift online widersprechen", "hklsw", bBPD);
                        else if (Global.BPD.GVs.IsAllowed("HKDSW")) cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bBPD);
                    }
                    miCol = cxm.AddMenu("als regelmäßige Lastschrift anlegen", "plan", bBPD);
                    AddPlanItems(cxm, miCol);
                    cxm.AddMenu("Empfänger legitimieren (nicht mehr markieren)", "legitim", bBPD);
                    cxm.AddSeparator();
                }
                else
                {
                    miCol = cxm.AddMenu("als regelmäßige Einnahme/Ausgabe anlegen", "plan", MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.plandatv00));
                    AddPlanItems(cxm, miCol);
                    cxm.AddSeparator();
                }

                // bBPD now holds the bank_splitt permission. In a multi-row selection this block
                // is skipped, so the later splitdelete item uses the value bBPD had before.
                bBPD = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.bank_splitt);
                // An existing split is detected by the _Split bit in EditStatus, not by IsSplit.
                if ((ums.EditStatus & (int)UmsEditStatus._Split) == (int)UmsEditStatus._Split)
                {
                    cxm.AddMenu("Splitbuchung bearbeiten", "split", bBPD);
                    cxm.AddMenu("Splitbuchung als Vorlage für Regel verwenden", "splitVorlage", bBPD);
                    cxm.AddMenu("Splitbuchungen löschen", "splitdelete", bBPD);
                }
                else
                {
                    cxm.AddMenu("Buchung splitten", "split", bBPD);
                    // Splitting by collective order also needs the kon_sammler permission.
                    cxm.AddMenu("Buchung anhand Sammelauftrag splitten", "sammelsplit", bBPD && MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.kon_sammler));
                }
                // Schnellsuche hier anzeigen
                if (!string.IsNullOrEmpty(msSchnellSuche))
                {
                    cxm.AddSeparator();
                    cxm.AddMenu("Umsätze nach '" + msSchnellSuche + "' suchen", "schnellsuche");
                }
                cxm.AddSeparator();
                // Both labels use the same "dateizu" key; only the wording depends on whether a
                // file is already linked.
                if (string.IsNullOrEmpty(ums.Datei))
                    cxm.AddMenu("Datei/Dokument zuordnen", "dateizu");
                else
                    cxm.AddMenu("Datei/Dokument öffnen oder bearbeiten", "dateizu");

                cxm.AddSeparator();
                cxm.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
                cxm.AddSeparator();



            }
            if (!bMehr)
            {
                cxm.AddMenu("Löschen (markierte Umsätze)", "Löschen", "Strg+L");
                cxm.AddSeparator();

            }

            // With one row, category assignment is greyed out for rows showing "(Splitbuchung)".
            // With several rows, a single splitdelete item is added if any selected row is split,
            // and category assignment stays enabled.
            if (iCount == 1)
            {
                cxm.AddMenu("Kategorie zuweisen", "kat", ums.KatName != "(Splitbuchung)");
            }
            else
            {
                foreach (MibelixUmsatz umsx in aGrid.SelectedItems)
                {
                    if (umsx.IsSplit)
                    {
                        cxm.AddMenu("Splitbuchungen löschen (markierte Umsätze)", "splitdelete", bBPD);
                        break;
                    }
                }
                cxm.AddMenu("Kategorie zuweisen", "kat");
            }
            cxm.AddMenu("Regel-Assistent für Kategorie-Zuweisung starten", "regel_ass");


            cxm.AddSeparator();

            if (!mbArchiv)
            {
                cxm.AddMenu("Empfänger in Datenbank übernehmen", "Empf");
                cxm.AddSeparator();

                // A single payment is enabled only for a single row; collective payments need
                // kon_sammler, more than one selected row, and Archiv being false.
                cxm.AddMenu("Zahlung erstellen", "zahlung", bEindeutig, "Strg+Z");
                bBPD = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.kon_sammler) && !bEindeutig && !Archiv;
                cxm.AddMenu("Sammelzahlung(en) erstellen", "sammelzahlung", bBPD, "Strg+S");

                cxm.AddSeparator();

                if (bEindeutig)
                {
                    // A row linked to a counter booking (UmbID > 0) gets show, unlink and delete
                    // items. A non-split row without a link gets a submenu of offline accounts
                    // other than its own, keyed "umb:<KontoID>".
                    if (bUmb)
                    {
                        cxm.AddMenu("Gegenbuchung anzeigen", "showumb");
                        // löschen der ID Referenz
                        cxm.AddMenu("Verknüpfung zu Gegenbuchung löschen", "delumbid");
                        //löschen der ID Referenz und des Umsatzes
                        cxm.AddMenu("Gegenbuchung löschen", "delumb");
                        cxm.AddSeparator();
                    }
                    else if (!ums.IsSplit)
                    {
                        miCol = cxm.AddMenu("Gegenbuchung auf Offline-Konto", "umbtop", MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.bank_umbuch));
                        bool bFirst = false;
                        foreach (KontoDaten konto in mKontoliste)
                        {
                            if (konto.KontoTyp == mibelixKontoTyp.Offline && konto.KontoID != ums.KontoID)
                            {
                                bFirst = true;
                                cxm.AddMenu(miCol, konto.KontoName, "umb:" + konto.KontoID.ToString());
                            }
                        }
                        // The placeholder key "umb:0" is not passed on by Popup_Clicked, because
                        // only IDs above 0 trigger PopupClicked.
                        if (!bFirst) cxm.AddMenu(miCol, "keine Offline-Konten vorhanden", "umb:0");
                        cxm.AddSeparator();
                    }
                }
            }

            cxm.AddMenu("Alle Umsätze als gelesen markieren", "readall");
            if (mbUmsReadManual)
            {
                cxm.AddMenu("markierte Umsätze als gelesen markieren", "read", "Strg+G");
                cxm.AddMenu("markierte Umsätze als nicht gelesen markieren", "unread", "Strg+G");
                cxm.AddSeparator();
            }

            // Reset to the umsexport permission, because the branches above may have changed bBPD.
            bBPD = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.umsexport);
            cxm.AddMenu("markierte Umsätze in Zwischenablage kopieren", "clipboard", bBPD, "Strg+W");
            cxm.AddMenu("markierte Umsätze exportieren", "export", bBPD, "Strg+E");

            // For one row, only the toggle that fits its current IsAuswertung state is shown; for
            // several rows, both directions are offered.
            if (bEindeutig)
            {
                cxm.AddSeparator();
                if (ums.IsAuswertung)
                    cxm.AddMenu("markierten Umsatz für die Auswertung deaktivieren", "ausw_d");
                else
                    cxm.AddMenu("markierten Umsatz für die Auswertung aktivieren", "ausw_a");
            }
            else
            {
                cxm.AddSeparator();
                cxm.AddMenu("markierte Umsätze für die Auswertung aktivieren", "ausw_a");
                cxm.AddMenu("markierte Umsätze für die Auswertung deaktivieren", "ausw_d");
            }

            if (mbOfflineKonto)
            {
                cxm.AddSeparator();
                cxm.AddMenu("Anfangssaldo ändern", "saldo");
            }

            cxm.AddSeparator();

            cxm.AddMenu("Drucken", "Drucken");



            // The menu replaces the grid's ContextMenu on every call and opens right away.
            aGrid.ContextMenu = cxm.GetContextMenu;
            aGrid.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// With the expertsOnly1 permission, the user-defined marking colours are listed with keys
        /// "mark_&lt;Ref&gt;" and shortcuts counted from 1 (the third colour gets "Strg+3").
        /// Otherwise three fixed items with keys mark_4 to mark_6 are added.
        /// </summary>
        private void AddColorItems(MibelixContextMenu cxm, MenuItem mi, bool bAllowed)
        {
            cxm.AddMenu(mi, "keine Markierung", "mark_0", "Strg+0");

            // über Option Farben vom Benutzer definierteFarben
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.expertsOnly1))
            {
                int i = 0;
                for (i = 0; i < Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Count; i++)
                {
                    clsFarbe f = Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Farbe(i);
                    cxm.AddMenu(mi, f.Name, "mark_" + f.Ref.ToString(), f.Color, "Strg+" + (i+1).ToString());
                }
                // After the loop, i equals the number of colours, so the separator appears only if
                // at least one colour was listed.
                if (i > 0) cxm.AddSeparator();
                cxm.AddMenu(mi, "Farben anpassen", "farben");
            }
            else  // Standard Farben
            {
                cxm.AddMenu(mi, "rote Markierung", "mark_4", 3158271, "Strg+1");
                cxm.AddMenu(mi, "grüne Markierung", "mark_5", 2413604, "Strg+2");
                cxm.AddMenu(mi, "gelbe Markierung", "mark_6", 4253182, "Strg+3");
            }
        }

        /// <summary>
        /// The keys carry the month interval after "plan_". Popup_Clicked parses it (plan_06 gives
        /// 6) but passes on the full key. "plan_edit" fails to parse and is passed on as well.
        /// </summary>
        private void AddPlanItems(MibelixContextMenu cxm, MenuItem mi)
        {
            cxm.AddMenu(mi, "monatlich", "plan_01");
            cxm.AddMenu(mi, "jeden 2. Monat", "plan_02");
            cxm.AddMenu(mi, "jeden 3. Monat", "plan_03");
            cxm.AddMenu(mi, "jeden 6. Monat", "plan_06");
            cxm.AddMenu(mi, "jährlich", "plan_12");
            cxm.AddSeparator(mi);
            cxm.AddMenu(mi, "bearbeiten", "plan_edit");
        }

        /// <summary>
        /// The first item toggles between single-line and multi-line display based on IsExpanded.
        /// Its "Darstellung" key leads to ChangeOutlineLevel.
        /// </summary>
        private void AddLayoutItems(MibelixContextMenu cxm, MenuItem mi, MibelixUmsatz ums)
        {
            // ggf. Layout anpassen
            if (ums.IsExpanded)
                cxm.AddMenu(mi, "einzeilige Darstellung", "Darstellung");
            else
                cxm.AddMenu(mi, "mehrzeilige Darstellung", "Darstellung");
            cxm.AddMenu(mi, "Layout ändern", "layout");
            cxm.AddMenu(mi, "Standard Layout wiederherstellen", "standard");
        }


        #endregion

        #region ---------------------------------------------  Popup-Click

        /// <summary>
        /// Dispatches a menu key. Keys that set bReload are passed on through PopupClicked together
        /// with the selected IDs; the rest are handled here. iExport is 0 on entry and on exit, and
        /// clipboard and export set it to 2 only while the event runs.
        /// </summary>
        private void Popup_Clicked(string key)
        {
            bool bReload = false;

            iExport = 0; // default - csv File

            // An empty key returns after iExport has already been reset.
            if (key == "") return;

            switch (key)
            {
                case "clipboard":
                    iExport = 2;
                    bReload = true;
                    break;
                case "Darstellung":
                    ChangeOutlineLevel();
                    break;
                case "delumb":
                    DelUmbuchung();
                    break;

                case "delumbid":
                    DelUmbuchungId();
                    break;

                case "Details":
                    bReload = true;
                    break;

                case "dateizu":
                    bReload = true;
                    break;

                case "Drucken":
                    bReload = true;
                    break;
                case "Empf":
                    bReload = true;
                    break;

                case "export":
                    iExport = 2;
                    bReload = true;
                    break;
                case "farben":
                    bReload = true;
                    break;

                case "Holen":
                    bReload = true;
                    break;

                case "hkdsw":
                    bReload = true;
                    break;

                case "hklsw":
                    bReload = true;
                    break;
                case "Kategorien":
                    bReload = true;
                    break;
                case "kat":
                    KatZuweisen(true);
                    break;

                case "Löschen":
                    // A deletion is passed on only when Loesche actually deleted rows; if the user
                    // cancels or an error occurs, nothing is passed on.
                    bReload = Loesche();
                    break;

                case "lastmark":
                    Markieren(0);
                    break;

                case "layout":
                    ZeigeOptionsUms(true, mbPayPalKonto);
                    break;

                case "legitim":
                    bReload = true;
                    break;



                case "planedit":
                    bReload = true;
                    break;

                case "saldo":
                    bReload = true;
                    break;

                case "sammelsplit":
                    bReload = true;
                    break;

                case "split":
                    bReload = true;
                    break;

                case "splitVorlage":
                    bReload = true;
                    break;

                case "splitdelete":
                    DeleteSplibuchungen();
                    break;

                case "showumb":
                    bReload = true;
                    break;

                // "standard" is accepted but does nothing here.
                case "standard":
                    break;

                case "zahlung":
                    bReload = true;
                    break;

                case "sammelzahlung":
                    bReload = true;
                    break;
                case "readall":
                    UmsReadKonto();
                    break;
                case "read":
                    MarkAsRead(true, false);
                    break;
                case "regel_ass":
                    bReload = true;
                    break;
                case "unread":
                    MarkAsRead(false, true);
                    break;
                case "korrektur":
                    MarkAsRead(true, true);
                    break;
                case "strgc":
                    // Copies the full text collected by ShowPopup, not the 25-character label.
                    STRGC(msSchnellSucheAlle);
                    break;
                case "ausw_a":
                    ActivateAuswertung(true) ;
                    break;
                case "ausw_d":
                    ActivateAuswertung(false);
                    break;

                default:
                    // Prefixed keys are parsed here. "mark_5" calls Markieren(5), and a value that
                    // fails to parse leaves 0, which clears the marks. "umb:<id>" is passed on
                    // only when the ID is above 0. "plan_" keys are always passed on.
                    int iKey = 0;
                    if (key.IndexOf("mark_") == 0)
                    {
                        int.TryParse(key.Substring(5), out iKey);
                        Markieren(iKey);
                    }
                    else if (key.IndexOf("umb:") == 0)
                    {
                        int.TryParse(key.Substring(4), out iKey);
                        bReload = iKey > 0;
                    }
                    else if (key.IndexOf("plan_") == 0)
                    {
                        int.TryParse(key.Substring(5), out iKey);
                        bReload = true;
                    }
                    else if (key == "schnellsuche")
                    {
                        // The key is passed on as "schnellsuche:" followed by the truncated search
                        // text.
                        key = key + ":" + msSchnellSuche;
                        bReload = true;
                    }
                    break;
            }

            if (bReload)
            {
                PopupClicked?.Invoke(key, GetSelectedIDs());
                // After a deletion has been passed on, an offline account is refreshed as well.
                if (key == "Löschen" && IsOfflineKonto(mKontoID))
                {
                    Refresh();  // used to refresh amount
                }
            }
            iExport = 0;
        }


        #endregion

        #region ---------------------------------------------  Layout

        /// <summary>
        /// Shows the print dialog with the current columns. When the user confirms, it copies the
        /// page orientation back to Hochformat, stores the chosen columns in the user's grid
        /// settings at mTableInd and returns true. Cancel or any exception returns false.
        /// </summary>
        public override bool ZeigeDruckOptions(ref bool Hochformat)
        {
            try
            {
                frmDruck frmDruck = new frmDruck(Hochformat, lColumns, mGrid.ActualWidth);
                frmDruck.IsUms = true;
                frmDruck.IsPayPal = mbPayPalKonto;
                frmDruck.IsKontoVisible = visKontoColumnVisibility == Visibility.Visible;
                frmDruck.Umsatz = aGrid.SelectedItem as MibelixUmsatz;
                frmDruck.ShowDialog();
                if (frmDruck.DialogResult.Value)
                {
                    Hochformat = frmDruck.Hochformat;
                    lColumns = frmDruck.Spalten;
                    
                    mGridTable.Columns = lColumns;
                    Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Umsätze: ZeigeDruckOptions: Catch", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Collects the IDs in SelectedItems order; with no selection the list is empty.
        /// </summary>
        List<int> GetSelectedIDs()
        {
            List<int> iList = new List<int>();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                iList.Add(ums.ID);
            }
            return iList;
        }

        /// <summary>
        /// Outside search mode, it moves the recordset to its first row, searches by ID and leaves
        /// mRS positioned on the match. In search mode, it scans only the filtered _umsaetze list.
        /// </summary>
        private bool SucheUmsatz(int ID)
        {
            if (!mbSuche)
            {
                mRS.MoveFirst();
                mRS.Find("ID", ID.ToString());
                return !mRS.EOF;
            }
            else
            {
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    if (ums.ID == ID) return true; 
                }
                return false;
            }
        }


        #region Markieren, Löschen

        /// <summary>
        /// Within one transaction, sets Flags of every selected row to key, replacing all bits, and
        /// rebuilds the flag tooltip from key and the linked file. Then it commits and raises
        /// DatenGeaendert.
        /// </summary>
        void Markieren(int key)
        {
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                ums.Flags = key;
                ums.FlagToolTip = GetFlagToolTip(key, ums.Datei);


                mDB.Execute("Update Umsätze set Flags = " + key.ToString() + " where ID = " + ums.ID.ToString());
            }

            mDB.CommitTrans();
            DatenGeaendert?.Invoke();
        }


        /// <summary>
        /// Asks for confirmation, then deletes the selected rows in one transaction and removes
        /// them from both cached lists. A progress window appears only for more than 10 rows.
        /// </summary>
        public bool Loesche()
        {

            try
            {
                int iCount = aGrid.SelectedItems.Count;
                if (iCount < 1) return false;

                MibelixProgress frmProg = null;
                int iAnzUms = 0;
                int iProg = 1;
                string sMsg = iCount > 1 ? "die " + iCount.ToString() + " markierten Umsätze" : "den markierten Umsatz";
                if (MessageBox.Show("Möchten Sie " + sMsg  + " löschen?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (iCount > 10)
                    {
                        // Progress is updated every iProg rows: 500 rows give iProg 10, so there
                        // are 50 updates, and the percentage is iAnzUms * 100 / iCount.
                        if (iCount > 1000) iProg = 100;
                        else if (iCount > 100) iProg = 10;
                        else if (iCount > 50) iProg = 5;
                        else if (iCount > 20) iProg = 2;

                        frmProg = new MibelixProgress();
                        frmProg.Show("Löschen", "Löschen von " + iCount.ToString() + " Umsätzen", false);
                    }
                    mDB.BeginTrans();
                    List<MibelixUmsatz> aList = new List<MibelixUmsatz>();
                    foreach (MibelixUmsatz ums in aGrid.SelectedItems)
                    {
                        // LoescheUmsZeile catches its own errors, so a failing row shows a message
                        // and the loop goes on with the next one.
                        LoescheUmsZeile(ums);
                        aList.Add(ums);
                        iAnzUms++;
                        if (iAnzUms % iProg == 0)
                        {
                            if (frmProg != null)
                            {
                                frmProg.Show("Löschen", "Löschen " + iAnzUms.ToString() + " von " + iCount.ToString() + " Umsätzen", false);
                                frmProg.Progress = iAnzUms * 100 / iCount;
                            }
                        }
                    }
                    mDB.CommitTrans();

                    if (frmProg != null) frmProg.Close();

                    // The cached lists are changed only after the commit and outside the loop over
                    // SelectedItems.
                    foreach (MibelixUmsatz ums in aList)
                    {
                        _umsaetzeKomplett.Remove(ums);
                        _umsaetze.Remove(ums);
                    }
                    int iCount1 = aList.Count;
                    DatenGeaendert?.Invoke();
                    RefreshUnread?.Invoke();
                    Mouse.OverrideCursor = null;
                    aGrid.Focus();
                    mRow = aGrid.SelectedIndex;  // nach dem Löschen Zeile markiert lassen
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "Umsatz löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// Deletes one transaction and what belongs to it. Split parts are removed when EditStatus
        /// is nonzero. A linked counter booking keeps its row but has its UmbID cleared. In PayPal
        /// short mode, rows whose AuftID is the negated ID are deleted too (ID 77 removes AuftID
        /// -77).
        /// </summary>
        private void LoescheUmsZeile(MibelixUmsatz ums)
        {
            try
            {
                // reguläre Splitbuchungen löschen
                if (ums.EditStatus != 0)
                {
                    // BuchungsID is placed in a quoted literal with single quotes doubled ("ab'c"
                    // becomes "ab''c"), and a null BuchungsID counts as an empty string.
                    mDB.Execute("DELETE FROM UmsZusatz WHERE KontoID = " + ums.KontoID.ToString() + " AND BuchungsID = '" + (ums.BuchungsID ?? "").Replace("'", "''") + "'");
                }
                if (ums.UmbID != 0)
                {
                    RecordSet rsUmb = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ums.UmbID.ToString(), mDB);
                    rsUmb.MoveFirst();
                    while (!rsUmb.EOF)
                    {
                        rsUmb.SetLong("UmbID", 0);
                        rsUmb.Update();
                        rsUmb.MoveNext();
                    }
                }
                mDB.Execute("DELETE FROM Umsätze WHERE ID = " + ums.ID.ToString());
                if (mbPayPalKonto && mPayPalShort)
                {
                    mDB.Execute("DELETE FROM Umsätze WHERE KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "Umsatzzeile löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
#endregion

        /// <summary>
        /// Switches the row display by acting as if the first column's header had been clicked,
        /// with null event arguments.
        /// </summary>
        private void ChangeOutlineLevel()
        {
            ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
        }

        #region Export

        /// <summary>
        /// Gets the rows in their current sort order from GetSortedUms into a local list.
        /// </summary>
        private void Export(bool bClipboard)
        {
            // Daten sortiert holen
            List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();

            umsaetze = GetSortedUms();
        }

#endregion
    }
}
