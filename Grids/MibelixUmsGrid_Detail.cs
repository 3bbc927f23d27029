/*
 * Applies option-dialog changes to a transaction grid, places and moves a details popup, loads
 * cost centres into a combo box, builds transaction queries by account and date range or by search
 * criteria, and fills the grid. Fill(int, ...) is the entry point: it stores account and range,
 * loads cost centres and the "Umsätze2" column layout, builds mSQLUms with GetRS, then either runs
 * GetRSSuche when bDoFilter is set or opens the transaction and UmsZusatz recordsets and hands
 * them to FillBasisUms or Fill(string, RecordSet). GetRSSuche fills _umsaetze and
 * _umsaetzeKomplett with the same objects, and OnUmsOKClick can later copy the complete list back
 * into the shown one. OnUmsOKClick compares the current option flags with the bOptions snapshot to
 * decide whether to reload, rebuild the list or only restyle.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;
using Mibelix.Syleno.Print;

#endregion

namespace Mibelix.Syleno.Grids
{
	/// <summary>
	/// Grafisch im UseControl anzeigen, für Einzelkonto/Umsätze oder Umsätze (mehrer Konen)
	/// </summary>
	public partial class MibelixUmsGrid_Detail : MibelixGridBase
	{
		#region Optionen

		/// <summary>
		/// Called when umsers click OK on Options page.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnUmsOKClick(object sender, EventArgs e) {
			// to check old ColumnState
			bool bCanExpand = false;
			// Set when any of the three detail flags differs from the value this grid last
			// applied; further down it forces _umsaetze to be rebuilt from _umsaetzeKomplett.
			bool bShowDetailsChange = false;
			if (Exop_Ums.OK)
			{
				// change column setting
				
        lColumns = Exop_Ums.Spalten;

        // Neue Spalten übernehmen für MibelixGridBase.ColumnChanged_StateChanged
        mGridTable.Columns = lColumns;
        // Writing the table back into the user's grid settings keeps the stored column set in step
        // with lColumns before the columns are shown and resized.
        Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
        // Wenn ResetKey == true hat der User einfach den Key angelegt und lColumnsUnsorted ist leer.
        // lColumnsUnsorted muss mit lColumns gefüllt werden, damit die Eigenschaften später übernommen werden, vgl. GridProperties_OK
        if (Exop_Ums.ResetKey) lColumnsUnsorted = lColumns;
        
        // Order matters: columns are shown first, then the Konto column visibility is set, then
        // the columns are resized, and only then is the display-index handler run.
        ShowUmsColumns();
				SetKontoColumnVisibility();
        ResizeColumns(true, false);

        // The flag is true only for the duration of this direct call to the display-index handler,
        // which gets null sender and args, and is reset right after.
        bRenewColumnVisibility = true;
        aGrid_ColumnDisplayIndexChanged(null, null);
        bRenewColumnVisibility = false;

        // The cached fields still hold the old values here; they are overwritten only in the next
        // lines, so this comparison must come first.
        if (bUmsShowDetails != Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid
					|| bUmsShowDetailsPopup != Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup
          || bUmsShowDetailsExtended != Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended) // Details hinzugenommen
					bShowDetailsChange = true;

				bUmsShowDetails = Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid;
				bUmsShowDetailsPopup = Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup;
        bUmsShowDetailsExtended = Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended;
        Global.grdCustom.ShowToolTip = MibelixOption.Flag.UmsTooltip;

        // Rows can expand when either in-grid details or extended details are on; otherwise the
        // image column is Hidden, which in WPF keeps its layout space.
        mbCanExpand = bUmsShowDetails || bUmsShowDetailsExtended;
        imgImageCol.Visibility = mbCanExpand ? Visibility.Visible : Visibility.Hidden;

        // Only when the popup option is off is an open details popup closed, and only if it
        // currently has the same visibility as the grid.
        if (!bUmsShowDetailsPopup) {
					// Vg. OnStateChange. Sonst wird Details-Popup vom Ştate sofort wieder angezeigt
					if (Exop_Ums_Details.Visibility == this.Visibility) {
						Exop_Ums_Details.CollapseOptions();
					}
				}

				// Wenn MibelixExapnder geändert wurde, muss der Grid entsprechend angepasst
				// Umsatz bekommt dazu eine Eigenschaft CanExpand. Ist CanExpand == false wird
				// die Zelle unabhängig von anderen Einstellungen nicht expandiert bzw
				// im expandierten Zustand automatisch wieder geschlossen
				if (bUmsShowDetailsExtended) {
          // True only with extended details on and the saved line setting differing from the
          // current UmsZeilen field, for example setting "3" against a field value of 2. A true
          // value skips the in-place row update below and later triggers a full reload.
          bCanExpand = Serialiser.CurUser.Option.Setting.UmsZeilen.StringToInt() == UmsZeilen ? false : true;
				} else bCanExpand = false;

				// Without a pending line change and with a row height above 5, every row's flags
				// are updated in place without reading the database; otherwise UmsZeilen takes the
				// saved setting.
				if (!bCanExpand && RowHeight > 5) { // nur Details
					foreach (MibelixUmsatz ums in _umsaetze) {
            // With extended details a row can expand only if it has at least one detail entry;
            // without them every row follows mbCanExpand.
            if (bUmsShowDetailsExtended)
              ums.CanExpand = ums.Details.Count > 0 && mbCanExpand;
            else ums.CanExpand = mbCanExpand;
						ums.VisCanExpand = (ums.CanExpand ? Visibility.Visible : Visibility.Collapsed);

						// Split rows (IsSplit true) never show in-grid or extended details,
						// whatever the options say.
						ums.ShowDetails = bUmsShowDetails && ums.IsSplit == false;
						ums.VisShowDetails = (ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed); // spUmsDetails Visibility setzt sich daraus zusammen
						ums.ShowDetailsExtended = bUmsShowDetailsExtended && ums.IsSplit == false;
						ums.VisShowDetailsExtended = (ums.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed); // spUmsDetails Visibility setzt sich daraus zusammen

            // Set details
						if (ums.WasExpanded) {
							// Rows that were already expanded get their details rebuilt so they
							// match the new flags.
							SetDetails(ums);
						}
					}
				} else UmsZeilen = Serialiser.CurUser.Option.Setting.UmsZeilen.StringToInt(); // Bei Detail-OFF bleibt sonst letztes Ergebnis gespeichert

				// Run again after the per-row updates, because the row loop can change what is
				// shown.
				SetKontoColumnVisibility();
			}

      // bOptions holds the flag values from before the dialog: index 5 short name, 4 short
      // purpose, 9 read colour, 10 category display, 0 multi-line. A changed short name or
      // purpose, or a pending line change with extended details, reloads everything through
      // Fill(mKey, mRS), with mbSuche true only during that call.
      if (MibelixOption.Flag.UmsNameKurz != bOptions[5] || MibelixOption.Flag.UmsVwzKurz != bOptions[4] || (bCanExpand && bUmsShowDetailsExtended))
      {
        mbSuche = true;
        mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
        mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;
        
        Fill(mKey, mRS);
        mbSuche = false;
      }
      // Wenn nö balken alle Änderungen außer mbMehrzeilig ausgeführt, Umsätze neu bereitstellen
      else if (!MibelixOption.Flag.UmsReadColor == bOptions[9] | bShowDetailsChange) // Details hinzugenommen
      {
        _umsaetze.Clear();
        foreach (var u in _umsaetzeKomplett) {
          _umsaetze.Add(u);
          }
        }
        // Bei Refresh in AuswertungCo werden die Zeichen neu aufgebaut. Hier mocht das grdKat selber
				if (MibelixOption.Flag.UmsKatNurEinAusZeigen != bOptions[10])
				{
          // The category grid is initialised again only when the flag changed and is now off.
          if (!MibelixOption.Flag.UmsKatNurEinAusZeigen)
          {
            grdKat.Init(Global.gKat, MibelixGridBase.eKategorieModus.Auswahl, false, false);
          }
				}

      // A multi-line change matters only when in-grid or extended details are on; clicking the
      // first column's header in code makes the header handling run again.
      if (MibelixOption.Flag.UmsMehrzeilig != bOptions[0] && (MibelixOption.Flag.UmsShowDetailsInGrid || MibelixOption.Flag.UmsShowDetailsExtended))
				{
          mbMehrzeilig = MibelixOption.Flag.UmsMehrzeilig;
          // Header neu einlesen
          ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
        }

        // Tooltip geändert?
        aGrid.CellStyle = Serialiser.CurUser.Option.Flag.UmsTooltip ? this.TryFindResource("DataGridUmsCellStyleTT") as Style : this.TryFindResource("DataGridUmsCellStyle") as Style;

        // Persists the changed options after all grid updates.
        MibelixOption.Serializer.Write();
		}

    /// <summary>
    /// OFFLINE, PAYPAL, ALB, SPARDA-ONLINE
    /// </summary>
    private void ShowExpandableDetails(MibelixUmsatz ums)
    {
      // Does nothing unless the popup mode is on.
      if (!bUmsShowDetailsPopup) return;

      try {
          double MARGIN_TOP_BOTTOM = 26;
          double MARGIN_TOP = 0;
          double MARGIN_BOTTOM = 0;

          // Without a ScrollViewer the whole item count is taken as the visible range.
          int count = mGrid.Items.Count; // Get the number of rows
          int topRow = 0; // First visible row
          int bottomRow = count; // Last visible row
          int visibleRows = (int)(mGrid.ActualHeight / mGrid.MinRowHeight) / 2;
          int pos = mGrid.Items.IndexOf(mGrid.CurrentItem);

          // Get a ScrollViewer
          ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(mGrid);

          if (scrollViewer != null)
          {
              // The offsets are used as row indices. For example, offset 40 and viewport 20 give
              // topRow 40 and bottomRow 61; a current row at 45 gives 5 < 10, so bTop is true.
              topRow = (int)scrollViewer.VerticalOffset;
              bottomRow = (int)scrollViewer.VerticalOffset + (int)scrollViewer.ViewportHeight + 1;
          }

          // True when the current row lies in the upper half of the visible range; the popup is
          // then bottom-aligned with a large bottom margin, otherwise top-aligned.
          bool bTop = (pos - topRow) < (bottomRow - topRow) / 2;

          // Details unter der Zeile, die expandiert wurde, zeigen
          Thickness Position;
          // VerticalAlignment Bottom
          if (bTop)
              Position = new Thickness(0, 0, 338, (240 + MARGIN_TOP + MARGIN_BOTTOM));
          // VerticalAlignment Top
          else Position = new Thickness(0, (MARGIN_TOP_BOTTOM + MARGIN_TOP), 338, 40);

          // Alignment and move image are set only while bExop_DetailsMargin is true;
          // OnMoveDetailsClick clears it, so a manually chosen position is not overridden here.
          Exop_Ums_Details.Update(ums, Position, bExop_DetailsMargin);

          if (bExop_DetailsMargin) {
              Exop_Ums_Details.MoveImage = bTop ? (int)enOrientation.MoveTopRight : (int)enOrientation.MoveBottomRight;
              Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Right;
              Exop_Ums_Details.VerticalAlignment = bTop ? VerticalAlignment.Bottom : VerticalAlignment.Top;
          }
      }
      catch
      {
      }
    }

		
		/// <summary>
		/// Details verschieben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnMoveDetailsClick(object sender, EventArgs e)
		{
			// Clearing the flag stops ShowExpandableDetails from changing the alignment set here.
			bExop_DetailsMargin = false;

			// Each click flips both the horizontal and the vertical side, so the popup alternates
			// between two positions, for example Right-Top and Left-Bottom.
			if (Exop_Ums_Details.HorizontalAlignment == HorizontalAlignment.Left) {
				Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Right;
				if (Exop_Ums_Details.VerticalAlignment == VerticalAlignment.Top) {
					Exop_Ums_Details.Margin = new Thickness(0, 0, 338, 240); // TopRight
					Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Bottom;
					Exop_Ums_Details.MoveImage = (int)enOrientation.MoveTopRight;
				} else {
					Exop_Ums_Details.Margin = new Thickness(0, 26, 338, 40);
					Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Top;
					Exop_Ums_Details.MoveImage = (int)enOrientation.MoveBottomRight;
				}
			} else {
				Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Left;
				if (Exop_Ums_Details.VerticalAlignment == VerticalAlignment.Top) {
					Exop_Ums_Details.Margin = new Thickness(0, 0, 0, 240);
					Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Bottom;
					Exop_Ums_Details.MoveImage = (int)enOrientation.MoveTopLeft;
				} else {
					Exop_Ums_Details.Margin = new Thickness(0, 26, 338, 40);
					Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Top;
					Exop_Ums_Details.MoveImage = (int)enOrientation.MoveBottomLeft;
				}
			}
		}

    #endregion

    #region Kostenstelle

    /// <summary>
    /// Hides the combo when the cost-centre function is not allowed. Otherwise it loads only once,
    /// until mKostenstelleFilled is reset, and rebuilds Global.gKostenstelle together with the
    /// combo items.
    /// </summary>
    public void FillKostenstellen() {
			if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Kostenstellen)) {
				cboKostenstelle.Visibility = Visibility.Collapsed;
				return;
			}

			if (mKostenstelleFilled) return;
			

			try {
				Global.gKostenstelle = new List<MibelixKostenstelle>();
				using (RecordSet RS = new RecordSet("Select * from Kostenstellen", mDB)) {
					cboKostenstelle.Items.Clear();

					// Item 0 is always a placeholder with ID 0; its text depends on whether the
					// table has any rows.
					MibelixKostenstelle Kat = new MibelixKostenstelle();
					Kat.ID = 0;
					if (RS.RecordCount == 0) Kat.Name = "(keine Kostenstellen vorhanden)";
					else Kat.Name = "(keine)";
					cboKostenstelle.Items.Add(Kat);

					RS.MoveFirst();
					while (!RS.EOF) {
						mHasKostenstelle = true;
						Kat = new MibelixKostenstelle();

						Kat.ID = RS.GetLong("ID");
						Kat.Nr = RS.GetLong("Nr");
						Kat.Name = RS.GetValue("Name");
						Kat.Parent = RS.GetLong("Parent");
						Kat.Flag = RS.GetLong("Flags");
						Kat.Einnahmen = RS.GetBool("Einnahmen");

						cboKostenstelle.Items.Add(Kat);
						Global.gKostenstelle.Add(Kat);

						RS.MoveNext();
					}

					// With an empty table only the placeholder exists and the combo is disabled.
					cboKostenstelle.IsEnabled = RS.RecordCount > 0;

					// ID 0 selects the placeholder; any other ID is looked up by
					// SelectKostenstelle.
					if (mKostenstelle == 0) cboKostenstelle.SelectedIndex = 0; // Keine
					else SelectKostenstelle();
          // Set only after a successful load; after an exception the flag stays false, so the next
          // call loads again.
          mKostenstelleFilled = true;
        }
			}
			catch (Exception ex) {
				MessageBox.Show(FEHLER + ex.ToString(), "Kostenstelle laden", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

    private void btnKostenstelle_Click(object sender, RoutedEventArgs e)
    {
      // Resetting the flag makes the next FillKostenstellen read the table again after the popup
      // has been handled.
      mKostenstelleFilled = false;
				PopupClicked?.Invoke("kostenstelle", new List<int>());
    }

    #endregion

    #region Auswerten

    /// <summary>
    /// Starts from the Konto column's Visible flag in Global.UmsGT, or Visible if no such column
    /// exists. In search mode the column is shown for all accounts or a group, and hidden when the
    /// grid's own account is searched. Outside search it is hidden whenever a single account is
    /// shown. Column index 2 is taken as the Konto column, and the result is also kept in
    /// visKontoColumnVisibility.
    /// </summary>
    private Visibility CheckKontoColumnVisibility(bool bSuche = false)
    {
      int iTab = 2;
      Visibility lVis = Visibility.Visible;
      // Wenn Spalte Konto unsichtbar gemacht wird, Spalte aber gelöst wurde ausblenden.
      ColumnFlags lCF = new ColumnFlags();
      foreach (GridColumn l in Global.UmsGT.Columns)
      {
        if (l.Name == "Konto")
        {
          lCF = new ColumnFlags(l.Flag);
          lVis = lCF.Visible ? Visibility.Visible : Visibility.Collapsed;
          break;
        }
      }

      if (bSuche)
      {
        // Spalte Konto nur Ausblenden, wenn nur ein Konto gesucht wird.
        if (mSuche.Konto == 0 || (mSuche.Gruppe && mSuche.KontoGruppe > 0))
        {
          lVis = Visibility.Visible;
        }
        else if (mSuche.Konto == mKontoID)
        {
          lVis = Visibility.Collapsed;
        }
      }
      else
      {
        if (mKontoID > 0)
          lVis = Visibility.Collapsed;
      }

      mGrid.Columns[iTab].Visibility = lVis;
      visKontoColumnVisibility = lVis;

      return lVis;
    }

    /// <summary>
    /// Builds the transaction query. KontoID 0 restricts to accounts from GetKontoIDs; Jahr0 drops
    /// the date filter. For example, KontoID 7 with a range gives "... where KontoID = 7 AND
    /// [Buchungsdatum] &gt;= '...' AND ... order by Kontoid, buchungsid ASC".
    /// </summary>
    private string GetRS(int KontoID, MibelixBereich bereich, bool UmsAbsteigend = false, bool bDruck = false)
    {
      string dvon = MibelixProcs.ConvDate2Hbci(bereich.DatumVonAsDate);
      string dbis = MibelixProcs.ConvDate2Hbci(bereich.DatumBisAsDate);

      StringBuilder sqlUms = new StringBuilder("Select  * from Umsätze ");

      try
      {
        // Bei KontoID = 0 Umsätze über ALLE Konten. KEIN Bezug auf mKontoID, es kann in diesem Fall 0 sein.
        if (KontoID == 0)
        {
          sqlUms.Append(GetKontoIDs());

          if (bereich.BereichAsEnum != MibelixBereich.eBereich.Jahr0)
          {
            sqlUms.Append(" and [Buchungsdatum] >= '" + dvon + "' AND [Buchungsdatum] <= '" + dbis + "'");
          }
        }

        // Konkrete einzelne Konten
        else
        {
          sqlUms.Append(" where KontoID = " + KontoID.ToString());

          if (bereich.BereichAsEnum != MibelixBereich.eBereich.Jahr0)
          {
            sqlUms.Append(" AND [Buchungsdatum] >= '" + dvon + "' AND [Buchungsdatum] <= '" + dbis + "'");
          }
        }

        // In SQL the appended ASC or DESC applies only to the last sort key, buchungsid; KontoID
        // stays ascending.
        sqlUms.Append(" order by Kontoid, buchungsid");

			// For printing the direction comes from UmsAbsteigend; otherwise it follows the grid's
			// current sort direction.
			if (bDruck) {
					if (UmsAbsteigend) sqlUms.Append(" DESC"); else sqlUms.Append(" ASC");
			} else {
					sqlUms.Append(mbColSortAsc ? " ASC" : " DESC");
			}
			}
      catch
      {
      }
      return sqlUms.ToString();
    }

    /// <summary>
    /// Umsätze gemäß Suche einlesen
    /// </summary>
    /// <param name="bProgress"></param>
    private RecordSet GetRSSuche(bool bProgress = true)
		{
      // Clears the shown list and starts a new complete list, builds WHERE fragments from mSuche,
      // then checks each record. A record that fails the checks but carries the ZusatzExtern edit
      // bit has its external UmsZusatz rows checked and added in its place.
      RecordSet RS = new RecordSet();
      string dvon = MibelixProcs.ConvDate2Hbci(mSuche.Von);
			string dbis = MibelixProcs.ConvDate2Hbci(mSuche.Bis);

			_umsaetze.Clear();
      _umsaetzeKomplett = new List<MibelixUmsatz>();

      try
      {
        List<string> sa = new List<string>();

        List<int> ia = new List<int>();

        // A group search adds "KontoID in (...)" only when the group has accounts; an empty group,
        // group 0 or Konto 0 adds no account restriction.
        if (mSuche.Gruppe)
        {
          if (mSuche.KontoGruppe > 0)
          {
            using (RecordSet RSKonto = new RecordSet("Select ID from Konten where Gruppe = " + mSuche.KontoGruppe.ToString(), mDB))
            {
              RSKonto.MoveFirst();
              if (!RSKonto.EOF)
              {
                string IDs = "KontoID in (";
                while (!RSKonto.EOF)
                {
                  IDs += RSKonto.GetLong("ID").ToString() + ",";
                  RSKonto.MoveNext();
                }
                IDs = IDs.Substring(0, IDs.Length - 1);
                IDs += ")";
                sa.Add(IDs);
              }
            }
          }
        }
        else
        {
          if (mSuche.Konto > 0) sa.Add("KontoID = " + mSuche.Konto.ToString());
        }

        // Range "alle" with optBereich 0 adds no date condition.
        if (mSuche.optBereich == 0 && mSuche.Bereich == "alle") { } // Alle Datenbank, wenn eingebuchte Umsätze auftauchen: BuchungsID heißt nur nicht leer vs AuszugsID muss Sortierung nicht stimmen?
        else sa.Add("[Buchungsdatum] >= \'" + dvon + "\' AND [Buchungsdatum] <= \'" + dbis + "\' ");

        // A positive Flag must match exactly, a negative one means flags equal 0, and 0 adds no
        // condition.
        if (mSuche.Flag > 0) sa.Add("Flags = " + mSuche.Flag.ToString());
        else if (mSuche.Flag < 0) sa.Add("Flags = 0");

        // Steuer 1 selects zero tax and 2 non-zero tax; other values add nothing.
        switch (mSuche.Steuer)
        {
          case 1: sa.Add("Steuer = 0 "); break;
          case 2: sa.Add("Steuer <> 0 "); break;
        }

        // Kategorie 0 means uncategorised (-1 or 0); positive categories are tested in
        // CheckSearchCriteria instead.
        if (mSuche.Kategorie == 0) sa.Add("(Kategorie = -1 or Kategorie = 0)  ");

        if (mSuche.NurUngelesen) sa.Add("LeseStatus = " + ((int)MibelixUmsatz.Status.Ungelesen).ToString());
        if (mSuche.NurDatei) sa.Add("Datei <> ''");
        if (mSuche.NurNotAuswertung)
        {
          sa.Add("AuswDatum = ''");
        }
  
        // The list sa holds WHERE fragments joined with " AND "; Substring trims the trailing "AND
        // " (4 chars), leaving one space before ORDER BY. If sa is empty "where " (6 chars) is
        // trimmed instead and the query has no condition.
        string Quelle = "Select  * from Umsätze where ";
        foreach (string s in sa)
        {
          Quelle += s + " AND ";
        }
        Quelle = Quelle.Substring(0, Quelle.Length - (sa.Count > 0 ? 4 : 6));
        Quelle += " order by KontoID, buchungsid";

        RS = new RecordSet(Quelle, mDB);

        MibelixProgress p = null;
        // A progress window appears only with bProgress and more than 100 rows; it updates every
        // 10th row up to 1000 rows and every 100th above. For example, 2500 rows give updates at
        // 100, 200 and so on, with 100 shown as 4 percent.
        int iStep = 1, current = 0, count;
        count = RS.RecordCount;

        RS.MoveFirst();

        if (bProgress)
        {
          if (count > 100)
          {
            if (count > 1000) iStep = 100;
            else if (count > 100) iStep = 10;

            p = new MibelixProgress();
            p.Show("Suche", "Suche von " + count.ToString() + " Umsätzen", false);
          }
        }

        if (!RS.EOF)
        {
          // The handler is subscribed and the global totals are reset only when the query returned
          // at least one row.
          aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);

          Global.gAusgaben = 0;
          Global.gEinnahmen = 0;
          Global.gEndSaldo = 0;
        }

        bool bOfflineRight = true;
        UmsCount = 0;
        while (!RS.EOF)
        {
          current++;
          // The right is looked up per record's own account and passed on to GetFilterUms.
          bOfflineRight = Mibelix.Syleno.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.UmsSuche, RS.GetLong("KontoID"));

          if (!CheckSearchCriteria(RS))
          {
            // Bit test: true only if the ZusatzExtern bit is set in EditStatus.
            if ((RS.GetLong("EditStatus") & (long)enumEditStatus.ZusatzExtern) == (long)enumEditStatus.ZusatzExtern)
            {
              // A null BuchungsID becomes empty and single quotes are doubled before the value
              // goes into the SQL string.
              using (RecordSet RSZ = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (RS.GetValue("BuchungsID") ?? "").Replace("'", "''")
                + "' AND Typ = " + ((int)MibelixUmsatz.Type.ZusatzExtern).ToString() + " AND KontoID = " + RS.GetLong("KontoID").ToString(), mDB))
              {
                RSZ.MoveFirst();
                while (!RSZ.EOF)
                {
                  if (CheckSearchCriteria(RSZ, true))
                  {
                    // The parent record's ID is passed with each external addition.
                    _umsaetze.Add(GetFilterUms(RSZ, bOfflineRight, true, true, RS.GetLong("ID")));
                    // Both lists receive the same object, so later flag changes on it show in
                    // both.
                    _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                  }
                  RSZ.MoveNext();
                }
              }
            }
          }
          else
          {
            _umsaetze.Add(GetFilterUms(RS, bOfflineRight, true));
            _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
          }

          if (p != null)
          {
            if (current % iStep == 0)
            {
              p.Show("Suche", "Suche in " + current.ToString() + " von " + count.ToString() + " Umsätzen", false);
              // Integer division, for example 150 of 2500 gives 6.
              p.Progress = (current * 100 / count);
            }
          }

          RS.MoveNext();
        }
        if (p != null) p.Close();
      }
      catch { }
      return RS;
    }

    private string GetKontoIDs()
    {
      // The leading " where" lets callers append the text straight after the table name; accounts
      // 3 and 5 with the right give " where KontoID in (3,5)".
      string s = " where KontoID in (";
      foreach (KontoDaten kd in mKontoliste)
      {
        if (kd.HasRightUms)
        {
          s = s + kd.KontoID.ToString() + ",";
        }
      }
      // Removes the trailing comma; if no account has HasRightUms the list gets 0, which is no
      // account, so the clause ends as " where KontoID in (0)".
      if (s.EndsWith(",")) s = s.Substring(0, s.Length - 1); else s = s + "0";
      s = s + ")";

      return s;
    }

    /// <summary>
    /// i counts active criteria and b holds the running result. When HasText returns false the
    /// record is rejected at once. optText 1 needs both texts, 2 the first without the second, and
    /// 3 either one. With no active criterion the record passes.
    /// </summary>
    private bool CheckSearchCriteria(RecordSet rs, bool bZus = false)
    {
      bool b = false;
      int i = 0;
      if (!string.IsNullOrEmpty(mSuche.Text))
      {
        i++;

        if (!HasText(rs, mSuche.Text, ref b)) return false; 

        if (!string.IsNullOrEmpty(mSuche.Text2))
        {
          bool b2 = false;
          switch (mSuche.optText)
          {
            case 1:
              if (b)
              {
                HasText(rs, mSuche.Text2, ref b2);
                b = b2;
              }
              break;
            case 2:
              if (b)
              {
                HasText(rs, mSuche.Text2, ref b2);
                if (b2) b = false;
              }
              break;
            case 3:
              if (!b)
              {
                HasText(rs, mSuche.Text2, ref b2);
                b = b2;
              }
              break;
          }
        }
        
      }

      if (mSuche.Betrag != 0)
      {
        // A failed text test rejects the record before the amount is checked; the amount result
        // then replaces b.
        if (i == 1 && !b) return false;  

        i++;
        double dBetrag = rs.GetValue("Betrag").BetragWert();

        switch (mSuche.Betrag)
        {
          // Mode 1 keeps debits, 2 credits (zero included), 3 the closed range Betrag1..Betrag2, 4
          // above Betrag1 and 5 below Betrag2. For example, text matched and mode 1 with 12.5
          // gives false.
          case 1: b = dBetrag < 0; break;
          case 2: b = dBetrag >= 0; break;
          case 3: b = dBetrag >= mSuche.Betrag1 && dBetrag <= mSuche.Betrag2; break;
          case 4: b = dBetrag > mSuche.Betrag1; break;
          case 5: b = dBetrag < mSuche.Betrag2; break;
        }
      }

      if (mSuche.Kategorie > 0)
      {
        // The category is compared only when no earlier criterion exists or the earlier ones
        // passed; otherwise b stays false.
        if (i == 0 || (i > 0 & b))
        {
          b = rs.GetLong("Kategorie") == mSuche.Kategorie;
        }

        i += 1;
      }
      
      return i == 0 ? true : b;
    }

    /// <summary>
    /// Builds the second-text condition from a field template: XXX is the comparison, YYY the
    /// leading connector and ZZZ the link between fields. For example, Felder 1, optText 2 and
    /// "abc" give " AND Name  not like '%abc%'  ". An unknown Felder value gives an empty string.
    /// </summary>
    private string GetNotText()
    {
      if (mSuche.optText == 0) return "";
      string s = "";
      string t = "";
      string and = "";
      string or = "";
      string text2 = (mSuche.Text2 ?? "").Replace("'", "''");

      switch (mSuche.Felder)
      {
        case 0: s = " YYY (Buchungstext XXX ZZZ VWZ XXX ZZZ Notiz XXX ZZZ Name XXX ZZZ Betrag XXX)  "; break;
        case 1: s = " YYY Name XXX  "; break;
        case 2: s = "YYY VWZ XXX  "; break;
        case 3: s = " YYY Betrag XXX "; break;
        case 4: s = " YYY Buchungstext XXX "; break;
        case 5: s = " YYY Notiz XXX "; break;
      }

      switch (mSuche.optText)
      {
        case 0: return "";
        case 1: t = " like '%" + text2 + "%'"; and = "AND"; or = "OR"; break; // Beides muss vorhanden sein
        case 2: t = " not like '%" + text2 + "%'"; and = "AND"; or = "AND"; break;
        case 3: t = " like '%" + text2 + "%'"; and = "OR"; or = "OR"; break;
        case 4: t = " not like '%" + text2 + "%'"; and = "OR"; or = "AND"; break;
      }

      s = s.Replace("XXX", t);
      s = s.Replace("YYY", and);
      s = s.Replace("ZZZ", or);
      return s;
    }

    /// <summary>
    /// Besides the type test, a matching account loads its bank parameter data into Global.BPD; an
    /// unknown ID returns false without loading.
    /// </summary>
    private bool IsOfflineKonto(int KontoID)
    {
      foreach (KontoDaten k in mKontoliste)
      {
				if (k.KontoID == KontoID) { 
					// Offline/Paypal-Rechtezuordnung
					string sHbciPfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.HBCIPath);
					Global.BPD.Load(k.BLZ_Bank, k.HBCIVersion, sHbciPfad);
					return k.KontoTyp == mibelixKontoTyp.Offline || k.KontoTyp == mibelixKontoTyp.Segment; 
				}
      }
      return false;
    }

		private bool IsPayPalKonto(int KontoID)
		{
      // mPayPalShort is set from the option on every call, before and regardless of the lookup.
      mPayPalShort = !Serialiser.CurUser.Option.Flag.UmsPayPalShowAll; 
			
      foreach (KontoDaten k in mKontoliste)
			{
				if (k.KontoID == KontoID) { return k.KontoTyp == mibelixKontoTyp.PayPal; }
			}
			return false;
		}

    /// <summary>
    /// Keine Umsätze erwartet. Dieses Konto danach filtern
    /// </summary>
    private bool ShowNoUms(int KontoID)
    {
      // True only for AlleEinzahlung, Segment and LogisNext accounts; an unknown ID gives false.
      foreach (KontoDaten kd in mKontoliste)
      {
        if (kd.KontoID == KontoID)
        {
          return kd.KontoTyp == mibelixKontoTyp.AlleEinzahlung || kd.KontoTyp == mibelixKontoTyp.Segment || kd.KontoTyp == mibelixKontoTyp.LogisNext;
        }
      }

      return false;
    }

    #endregion

    #region Fill

    /// <summary>
    /// Für Einzelkonto und zum Bereich passend
    /// </summary>
    /// <param name="KontoID">Konto</param>
    /// <param name="Bereich">Bereich</param>
    /// <param name="db">Datenbank</param>
    public void Fill(int KontoID, MibelixBereich Bereich, Connection db, bool basis, MibelixKategorien Kategorien)
    {
      // Loads the output path and settings, syncs mSuche with the account and range, loads
      // columns, builds mSQLUms, then fills either through the search path or through the normal
      // path.
      mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
      mDB = db;
      bDoResize = false;
      // A resize is needed when switching between all accounts (0) and a single account, for
      // example from 0 to 5, or when the horizontal scrollbar option is off.
      if (mKontoID == 0 && KontoID != 0 || mKontoID != 0 && KontoID == 0) bDoResize = true;
      else if (!bUmsHScrollbar) bDoResize = true; // 3.2.0.0

      // Reads the output path row from Daten; the recordset is disposed in finally even if reading
      // fails.
      RecordSet RS = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixProcs.mibelixDatenTyp.UmsAusgabePfad_ebanking).ToString(), mDB);
      try
      {
        RS.MoveFirst();
        if (!RS.EOF) UmsRootPath = RS.GetValue("Daten");

      }
      finally
      {
        if (RS != null)
          RS.Dispose();
      }

      if (mKontoID != KontoID)
      {
        // Sonst wird das prev. Filter-Konto angezeigt
        mSuche.Konto = KontoID;
      }
      // The comparison with the old mKontoID must happen before this assignment.
      mKontoID = KontoID;
      mBereich = Bereich;
      Global.gKat = Kategorien;
      mSuche.Bereich = mBereich.Bereich;
			mSuche.BereichNummer = mBereich.BereichNumber;

			FillKostenstellen();

			aGrid.DataContext = SetColors();

			// Grid-Eigenschaften laden + ggf. Spalten
			var mKeyLocal = mKey; // Columnwidths are unsorted and sorted, depending on MibelixOption.Flag.MenuAutoFit/MibelixOption.Flag.AutoFit. Because adding column for kategorie etc., two keys are used.
			// mKey is switched to "Umsätze2" only for LoadColumns; the stored sort direction is
			// taken only when mKey was empty, and mKey is restored afterwards.
			mKey = "Umsätze2"; var tab = LoadColumns(); 
			if (string.IsNullOrEmpty(mKeyLocal)) mbColSortAsc = tab.SortDirection == MibelixGridBase.SORT_ASC;
			mKey = mKeyLocal;

      // Must follow the sort-direction step, because GetRS uses mbColSortAsc when not printing.
      mSQLUms = GetRS(KontoID, Bereich, false);

			// IsOfflineKonto also loads bank parameter data for the account.
			mbOfflineKonto = IsOfflineKonto(KontoID);
			mbPayPalKonto = IsPayPalKonto(KontoID);

			SetGridLookAndFeel();

			spKat.Visibility = Visibility.Hidden; // Hier nicht anzeigen, ggf. mit Fill(string, RecordSet) wieder sichtbar

			aGrid.ContextMenu = null; // 3.2.0.0

			// The search path fills the lists through GetRSSuche over the range dates, sets the
			// row height and returns before the UmsZusatz recordset is opened.
			if (bDoFilter) {
				mSuche.Von = mBereich.DatumVonAsDate; 
				mSuche.Bis = mBereich.DatumBisAsDate;
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				RecordSet x = GetRSSuche();

				if (_umsaetze.Count == 0) {
					Mouse.OverrideCursor = null;
					MessageBox.Show("Die Suche ergab kein Ergebnis.", "Fill", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}

				mGrid.RowHeight = SetRowHeight();
				mGrid.MinRowHeight = mGrid.RowHeight;

				mBereich.BereichNumberNoEvents = mSuche.BereichNummer;

				aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);

				Mouse.OverrideCursor = null;
				return;
			}

      // RSUms is disposed at the end of this block, while mRSZusatz stays open as a field and the
      // previous one is closed first.
      using (RecordSet RSUms = new RecordSet(mSQLUms, mDB))
      {
          Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

          mbBasis = basis;

					// Zusatz laden
					string ids = KontoID.ToString();
					string sqlZus = "select * from UmsZusatz where KontoID = " + ids;

					// Alle 
          if (KontoID == 0)
          {
						// For all accounts ids becomes the " where KontoID in (...)" clause, so
						// the date fragment starting with AND fits both branches.
						ids = GetKontoIDs();
						sqlZus = "select * from UmsZusatz" + ids;          
					}
          if (Bereich.BereichAsEnum != MibelixBereich.eBereich.Jahr0)
          {
            string dvon = MibelixProcs.ConvDate2Hbci(Bereich.DatumVonAsDate);
            string dbis = MibelixProcs.ConvDate2Hbci(Bereich.DatumBisAsDate);
            sqlZus += " AND [Buchungsdatum] >= '" + dvon + "' AND [Buchungsdatum] <= '" + dbis + "'";
          }
          sqlZus += " order by ID";
     
          if (mRSZusatz != null) mRSZusatz.Close();
          mRSZusatz = new RecordSet(sqlZus, mDB);

					aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
					
					// Both fill methods get the same "Umsätze2" key and the open transaction
					// recordset.
					if (mbBasis) FillBasisUms("Umsätze2", RSUms);
					else Fill("Umsätze2", RSUms);

					Global.dUmsGridWidth = aGrid.ActualWidth; // Global.dUmsGridWidth auf ActualWidth (visible width; ohne Scrollbarer Teile) setzen

					Global.mbPayPalKonto = mbPayPalKonto;
					Global.mbPayPalShort = mPayPalShort;

          aGrid.Focus(); // 3.2.0.6 Für Show Right-Fkt, Resize ausblenden

          if (bDoFilter) FilterUms(); // Fill types for setting sorting 

          Mouse.OverrideCursor = null;

          SetKontoColumnVisibility();

          // Columns are resized only when a resize was flagged above and the horizontal scrollbar
          // option is off.
          if (bDoResize && !bUmsHScrollbar) ResizeColumns(mbMehrzeilig, true); // Nach Einrichtung Umsätze ergänzen

        }
    }

    

    #endregion [Fill]

  }
}
