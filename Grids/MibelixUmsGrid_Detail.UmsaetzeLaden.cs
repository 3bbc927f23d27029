/*
 * Turns the rows of a RecordSet of bookings (Umsätze) into MibelixUmsatz objects, either for the
 * detail grid or for a print list. Fill and FillBasisUms first reset shared state through
 * ResetValues and reload the column layout when the key changes. They then walk the record set and
 * call GetUms for each row, which reads the fields, adds to the income, expense and end-balance
 * totals in Global, and attaches split parts and detail lines. The Basis variants put a merged
 * placeholder in place of each row older than 90 days. The print variants fill _druckumsaetze
 * only. Row numbering through UmsCount and the mAnzDetailRows counter are shared by all builders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Grids
{
	/// <summary>
	/// Interaktionslogik für MibelixUmsGrid_Detail.xaml
	/// </summary>
	public partial class MibelixUmsGrid_Detail : MibelixGridBase
	{
		#region Umsätze laden

		private void Fill(string sKey, RecordSet rs)
		{
			// sSchritt names the last step reached; the catch at the end puts it into the error
			// box so a failure can be located.
			string sSchritt = "Start";

			// mAnzDetailRows restarts at zero; GetUms and AddDetails add to it for every detail or
			// split line they build.
			this.mAnzDetailRows = 0;
			try
			{
				// lMark holds the marking colour refs and always starts with 0. With the Cross
				// option the entries come from the configured marking colours; otherwise they are
				// fixed at 4, 5 and 6.
				this.lMark = new List<int>();
				this.lMark.Add(0);
				if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Cross))
				{
					for (int x = 0; x < Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Count; x++)
					{
						Mibelix.Syleno.Option.clsFarbe f = Global.gFarben.Typ(clsFarben.eFarbTyp.enMarkieren).Farbe(x);
						this.lMark.Add(f.Ref);
					}
				}
				else
				{
					this.lMark.Add(4);
					this.lMark.Add(5);
					this.lMark.Add(6);
				}

				sSchritt = "Markierung gefüllt";
				this.mbInit = true;
				this.mCancelLoad = false;

				bool bInitialColumn = false;
				// A different key forces a column reload. With the same key, a reload is also
				// forced if the current or previous account was PayPal and either the PayPal state
				// flipped or short PayPal mode is on. Example: mbPayPalKonto true and
				// mbPayPalKonto_old false gives a reload.
				bool bInitKatColumn = mKey != sKey;
				if (!bInitKatColumn)
				{
					if (this.mbPayPalKonto || this.mbPayPalKonto_old)
						bInitKatColumn = this.mbPayPalKonto != this.mbPayPalKonto_old || this.mPayPalShort;
				}

				// The key is stored only after the comparison, so the next call can detect a
				// change.
				this.mKey = sKey;

				if (bInitKatColumn)
				{
					sSchritt = "LoadColumns";
					// The layout goes into Global.UmsGT, which SetKontoColumnVisibility reads
					// later. If LoadColumns returns null, Fill returns before any row is loaded.
					Global.UmsGT = this.LoadColumns();
					if (Global.UmsGT != null)
					{
						sSchritt = "CheckSteuerColumn";
						CheckSteuerColumn(Global.UmsGT);
						sSchritt = "CheckKontoColumn";
						CheckKontoColumn(Global.UmsGT);
						
						sSchritt = "SetColumns";
						SetColumns(Global.UmsGT);
					}
					else
						return;
				}
				else if (this.mbPayPalKonto != this.mbPayPalKonto_old)
				{
					// This branch keeps the layout and only sets the visibility of the "Gebühr"
					// column.
					sSchritt = "Not LoadColumns";

					// Default flags are used if lColumns has no "Gebühr" entry.
					ColumnFlags dt = new ColumnFlags();
					foreach (GridColumn gc in lColumns)
					{
						if (gc.Name == "Gebühr")
						{
							dt = new ColumnFlags(gc.Flag);
							break;
						}
					}
					foreach (DataGridColumn dc in this.aGrid.Columns)
					{
						if (dc.Header.ToString() == "Gebühr")
						{
							// The fee column follows its stored Visible flag only for a PayPal
							// account outside short mode; in every other case it stays hidden.
							if (this.mbPayPalKonto && !mPayPalShort)
								dc.Visibility = dt.Visible ? Visibility.Visible : Visibility.Hidden;
							else
								dc.Visibility = Visibility.Hidden;
						}
					}
				}
				else
				{
					// With an unchanged layout, only the Konto column visibility is refreshed.
					sSchritt = "CheckKontoColumnVisibility";
					CheckKontoColumnVisibility(false);
				}

				// The current PayPal state is remembered so the next call can compare against it.
				this.mbPayPalKonto_old = this.mbPayPalKonto;

				try
				{
					// ResetValues clears the totals and both collections. Any error it throws is
					// swallowed so that loading still continues.
					this.ResetValues(rs, bInitKatColumn);
				}
				catch 
				{ 
				}

				int umsCount = 0;
				rs.MoveFirst();

				// Rows are gathered in the "umsaetze" resource collection, which is assigned to
				// _umsaetze only after the loop.
				Umsaetze newUmsaetze = (Umsaetze)this.FindResource("umsaetze");
				this.lNotizen = new List<string>();
				// With an empty record set, one placeholder row with the no-data text is shown and
				// the row height is set to 0. bInitialColumn then stops the selection and
				// mark-as-read steps further down.
				if (rs.EOF)
				{
					MibelixUmsatz ums = new MibelixUmsatz();
					ums.IsEmpty = true;
					ums.VisIsEmpty = Visibility.Visible;
					ums.VisShowDetails = Visibility.Collapsed;
					ums.IsNotEmpty = false;
					ums.KeineDaten = this.mbShoNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
					ums.IsExpanded = true;
					ums.VisIsExpanded = Visibility.Visible;
					ums.DetailWidth = this.ActualWidth - 3;
					this._umsaetze.Add(ums);
					this.mGrid.RowHeight = 0;
					this.mGrid.MinRowHeight = 0;
					bInitialColumn = true;
				}
				else
				{
					sSchritt = "Fill Umsätze";
					this.mGrid.MinRowHeight = this.SetRowHeight();
					this.mGrid.RowHeight = this.mGrid.MinRowHeight;

					// The ShowKontoStand right is checked for the first row's account; GetUms
					// checks it again for each row's own account.
					bool bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, rs.GetLong("KontoID"));

					// In descending order the first row is the newest, so its SaldoNach is the end
					// balance. In ascending order GetUms overwrites gEndSaldo on every row, so the
					// last row's value remains.
					if (!mbColSortAsc)
					{
						Global.gEndSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
					}

					this.UmsCount = 0;

					this.DetailsWidth = GetDetailsWidth(rs.RecordCount);

					while (!rs.EOF)
					{
						// GetUms returns null for PayPal fee rows in short mode. Such rows are
						// skipped and are not counted.
						MibelixUmsatz ums = this.GetUms(rs, bSaldo, true, true);
						if (ums != null)
						{
							newUmsaetze.Add(ums);
							this._umsaetzeKomplett.Add(this._umsaetze[this._umsaetze.Count - 1]);
							// Notes are collected without duplicates, in the order they are first
							// seen.
							if (!string.IsNullOrEmpty(ums.Notiz))
							{
								if (!lNotizen.Contains(ums.Notiz))
									lNotizen.Add(ums.Notiz);
							}
							umsCount++;
						}

						// Errors from MoveNext are swallowed. The cancel flag is checked after
						// each row, so cancelling keeps the rows read so far.
						try
						{
							rs.MoveNext();
						}
						catch 
						{ }

						if (this.mCancelLoad)
						{
							break;
						}
					}

					// With mKontoID 0, several accounts are shown, so the end balance is rebuilt
					// as a sum over the accounts.
					if (mKontoID == 0)
						GetSaldoAllKonten();

					// The currency of the first row, with a leading space, is stored in
					// mKontoWaehrung.
					if (newUmsaetze.Count > 0)
						mKontoWaehrung = " " + newUmsaetze[0].Währung;

					sSchritt = "SetKontoColumnVisibility 2";
					this.SetKontoColumnVisibility();
				}

				sSchritt = "SetSortColumn";
				// A failure in SetSortColumn only changes the recorded step; loading goes on.
				try
				{
					this.SetSortColumn();
				}
				catch 
				{ 
					sSchritt = "SetSortColumn:Catch";
				}

				try
				{
					sSchritt = "Find Kategorie column";
					if (bInitKatColumn)
					{
						// mKatCol keeps the display index of the column at position 5. It is
						// refreshed only when the columns were reloaded.
						this.mKatCol = this.aGrid.Columns[5].DisplayIndex;
					}
				}
				catch 
				{
					sSchritt = "Find Kategorie column: Catch";
				}
				sSchritt = "Set Umsätze";
				this._umsaetze = newUmsaetze;

				// Selection-change handling is switched off while the initial row is selected, and
				// switched back on afterwards.
				this.mDoUmsSelChanged = false;
				if (!bInitialColumn && this._umsaetze.Count > 0)
				{
					// Rows are marked as read unless mbUmsReadManual is set.
					if (!mbUmsReadManual)
					{
						// Read immer setzen, wenn nicht durch Parameter abgestellt
						sSchritt = "MarkAllAsRead";
						this.MarkAllAsRead();
					}

					// In ascending order the newest row is last, so the last row is selected;
					// otherwise the first. mRow holds the selected index.
					if (this.mbColSortAsc)	// aufsteigende Datumsanordnung
					{
						sSchritt = "Select last Ums";
						this.aGrid.SelectedItem = this._umsaetze[this._umsaetze.Count - 1];
						this._umsaetze[this._umsaetze.Count - 1].IsSelected = true;
						this.mRow = this._umsaetze.Count - 1;
					}
					else
					{
						sSchritt = "Select first Ums";
						this.aGrid.SelectedItem = this._umsaetze[0];
						this._umsaetze[0].IsSelected = true;
						this.mRow = 0;
					}
				}
				this.mDoUmsSelChanged = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(FEHLER + sSchritt + "\r\n" + ex.ToString(), "MibelixUmsGrid_Detail:Fill", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		#region Umsätze für Druck
		/// <summary>
		/// Builds the print list _druckumsaetze from the record set. Grid columns and collections
		/// are left unchanged. Because bSums is passed as true, the Global totals are still added
		/// to.
		/// </summary>
		private void FillForDruck(string sKey, RecordSet rs)
		{
			try
			{
				this._druckumsaetze = new Umsaetze();

				rs.MoveFirst();
				// With an empty set, the user gets an information message and _druckumsaetze stays
				// empty.
				if (rs.EOF)
				{
                    System.Windows.MessageBox.Show("Es wurden im gewählten Zeitraum keine Umsätze zum Drucken gefunden.",
                        "Umsätze drucken", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				bool bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, rs.GetLong("KontoID"));

				MibelixUmsatz ums = new MibelixUmsatz();
				this.UmsCount = 0;
				while (!rs.EOF)
				{
					ums = GetUms(rs, bSaldo, true, false);
					if (ums != null)
					{
						// Every print row is marked selected.
						ums.IsSelected = true;
						this._druckumsaetze.Add(ums);
					}

					try
					{
						rs.MoveNext();
					}
					catch
					{ }
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(FEHLER + ex.ToString(), "MibelixUmsGrid_Detail:FillForDruck", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void FillBasisUms(string sKey, RecordSet rs)
		{
			try
			{
				this.mbInit = true;
				this.mAnzDetailRows = 0;
				this.mCancelLoad = false;

				// Only a key change triggers a column reload here; the PayPal state is not
				// checked.
				bool bLoadColumns = mKey != sKey;

				this.mKey = sKey;

				if (bLoadColumns)
				{
					GridTable gt = this.LoadColumns();
					if (gt != null)
						this.SetColumns(gt);
					else
						return;
				}

				// Unlike in Fill, an error in ResetValues is not caught separately and ends the
				// method through the outer catch.
				this.ResetValues(rs, bLoadColumns);

				DateTime dt = DateTime.Today;
				// Basis is today minus 90 days, converted to an HBCI date string and then to a
				// number. Each row's Buchungsdatum is converted to a number the same way and
				// compared against it.
				int Basis = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(dt.AddDays(-90)));

				int iDate;

				// The progress window is shown only for a non-empty set and is closed after either
				// branch.
				MibelixProgress ap = new MibelixProgress();
				MibelixUmsatz newUmsatz = new MibelixUmsatz();

				rs.MoveFirst();
				if (rs.EOF)
				{
					newUmsatz.IsEmpty = true;
					newUmsatz.VisIsEmpty = Visibility.Visible;
					newUmsatz.VisShowDetails = Visibility.Collapsed;
					newUmsatz.IsNotEmpty = false;
					newUmsatz.KeineDaten = this.mbShoNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
					newUmsatz.IsExpanded = true;
					newUmsatz.VisIsExpanded = Visibility.Visible;
					newUmsatz.DetailWidth = this.ActualWidth - 3;
					this._umsaetze.Add(newUmsatz);
					this.mGrid.RowHeight = 0;
					this.mGrid.MinRowHeight = 0;
				}
				else
				{
					this.mGrid.MinRowHeight = this.SetRowHeight();
					this.mGrid.RowHeight = this.mGrid.MinRowHeight;

					ap.Show("Umsatz-Anzeige", " ", false);
					// The progress window's Cancel event is wired to CancelLoad. The loop checks
					// mCancelLoad after each row.
					ap.Cancel += new MibelixProgress.CancelEventHandler(this.CancelLoad);

					bool bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, rs.GetLong("KontoID"));

					this.UmsCount = 0;

					this.DetailsWidth = GetDetailsWidth(rs.RecordCount);

					while (!rs.EOF)
					{
						string sDat = rs.GetValue("Buchungsdatum");
						iDate = MibelixProcs.StringToInt(sDat);
						if (iDate < Basis)
						{
							// A row older than the cutoff becomes a merged placeholder showing its
							// date and the hide text. GetUms is not called for it, so UmsCount and
							// the totals stay unchanged. The placeholder is added to both lists.
							newUmsatz = new MibelixUmsatz();
							newUmsatz.IsMerged = true;
							newUmsatz.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(sDat) + " : " + Global.UMS_HIDE_TEXT;
							newUmsatz.DetailWidth = GetDetailsWidth(0);
							this._umsaetze.Add(newUmsatz);
							this._umsaetzeKomplett.Add(newUmsatz);
						}
						else
						{
							newUmsatz = GetUms(rs, bSaldo, true, true);
							if (newUmsatz != null)
							{
								this._umsaetze.Add(newUmsatz);
								this._umsaetzeKomplett.Add(this._umsaetze[this._umsaetze.Count - 1]);
							}
						}

						// Unlike in Fill, errors from MoveNext are not swallowed here.
						rs.MoveNext();

						if (this.mCancelLoad)
						{
							break;
						}
					}
				}

				ap.Close();

				this.SetSortColumn();
				// Here mKatCol is set unconditionally, even when the columns were not reloaded.
				mKatCol = this.aGrid.Columns[5].DisplayIndex;
			}
			catch (Exception ex)
			{
				MessageBox.Show(FEHLER + ex.ToString(), "MibelixUmsGrid_Detail:FillBasis", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Print counterpart of FillBasisUms. It uses the same 90-day cutoff, and its placeholders
		/// are marked selected like the real rows.
		/// </summary>
		private void FillBasisUmsForDruck(string sKey, RecordSet rs)
		{
			try
			{
				DateTime dt = DateTime.Today;
				int Basis = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(dt.AddDays(-90)));
				int iDate = 0;

				this._druckumsaetze = new Umsaetze();

				rs.MoveFirst();
				if (rs.EOF)
				{
					MessageBox.Show("Es wurde keine Umsätze gefunden.", "FillBasisUmsForDruck",
						MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				bool bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, rs.GetLong("KontoID"));

				MibelixUmsatz newUmsatz = new MibelixUmsatz();
				this.UmsCount = 0;
				while (!rs.EOF)
				{
					string sDat = rs.GetValue("Buchungsdatum");
					iDate = MibelixProcs.StringToInt(sDat);
					if (iDate < Basis)
					{
						newUmsatz = new MibelixUmsatz();
						newUmsatz.IsMerged = true;
						newUmsatz.IsSelected = true;
						newUmsatz.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(sDat) + " : " + Global.UMS_HIDE_TEXT;
						this._druckumsaetze.Add(newUmsatz);
					}
					else
					{
						newUmsatz = GetUms(rs, bSaldo, true, false);
						if (newUmsatz != null)
						{
							newUmsatz.IsSelected = true;
							this._druckumsaetze.Add(newUmsatz);
						}
					}

					rs.MoveNext();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(FEHLER + ex.ToString(), "MibelixUmsGrid_Detail:FillBasisForDruck", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		#endregion

		/// <summary>
		/// Sums the last balance of each account block in _umsaetze. This expects each account's
		/// rows to be adjacent; an account that appears in two blocks is counted twice.
		/// </summary>
		private void GetSaldoAllKonten()
		{
			Global.gEndSaldo = 0;
			// With no rows the end balance stays 0.
			if (this._umsaetze.Count < 1)
				return;

			// Ascending example with K1 100, K1 150, K2 20: at K2 it adds 150, and after the loop
			// it adds 20, giving 170. Descending example with K1 150, K1 100, K2 20: it starts at
			// 150 and adds 20 at K2, also giving 170.
			int from = 0;
			int to = this._umsaetze.Count;
			int lastID = this._umsaetze[0].KontoID;

			MibelixUmsatz ums = null, lastUms = null;

			if (!this.mbColSortAsc)
				Global.gEndSaldo = this._umsaetze[0].Saldo;

			for (int i = from; i < to; i++)
			{
				ums = this._umsaetze[i];
				if (ums.KontoID != lastID)
				{
					if (this.mbColSortAsc)
						Global.gEndSaldo += lastUms.Saldo;
					else
						Global.gEndSaldo += ums.Saldo;
				}
				lastID = ums.KontoID;
				lastUms = ums;
			}
			if (this.mbColSortAsc)
				Global.gEndSaldo += lastUms.Saldo;
		}

		private void SetKontoColumnVisibility()
		{
			// When a single account is selected (mKontoID > 0), column 2 is hidden in the grid.
			this.aGrid.Columns[2].Visibility = this.mKontoID > 0 ? Visibility.Hidden : Visibility.Visible;

			bool bHide = this.mKontoID > 0;
			foreach (GridColumn gc in Global.UmsGT.Columns)
			{
				if (gc.Name == "Konto")
				{
					// The stored Konto column flag keeps the same state in bit 1: it is set when
					// hidden and cleared when shown. Example: 6 becomes 7 on hide; 7 becomes 6 on
					// show, where the XOR runs only after the bit was found set.
					if (bHide)
					{
						if ((gc.Flag & 1) != 1)
							gc.Flag = gc.Flag | 1;
					}
					else
					{
						if ((gc.Flag & 1) == 1)
							gc.Flag = gc.Flag ^ 1;
					}
				}
			}
		}

		/// <summary>
		/// Initialisiert alle Werte.
		/// </summary>
		/// <param name="rs"></param>
		/// <param name="bInitKat">gibt an, ob die Kategorienfarben initialisiert werden</param>
		private void ResetValues(RecordSet rs, bool bInitKat)
		{
			// mGesUms holds the total record count, and the scroll position is reset.
			this.mGesUms = rs.RecordCount;
			this.mTop = 0;
			this.mLeft = 0;

			// In search mode (mbSuche) the stored mRS is kept. Otherwise the previous set is
			// closed and replaced by rs.
			if (!mbSuche)
			{
				if (this.mRS != null)
					this.mRS.Close();
				this.mRS = rs;
			}

			// The totals restart from zero, because GetUms adds to them row by row.
			Global.gEinnahmen = 0;
			Global.gAusgaben = 0;
			Global.gEndSaldo = 0;
			Global.gSumme = true;

			this.grdKat.Init(Global.gKat, MibelixGridBase.eKategorieModus.Auswahl, false, false);
			this.grdKat.Width = 400;

			// Both lists are cleared so the fill loops start empty.
			this._umsaetze.Clear();
			this._umsaetzeKomplett.Clear();
			ResetImage();
		}

		private void ResetImage()
		{
			// The image column header is reset to the image at Global.uriPlus.
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = Global.uriPlus;
			bi.EndInit();
			this.imgImageCol.Source = bi;
		}

		/// <summary>
		/// Liest den neuen Umsatz ein
		/// </summary>
		/// <param name="rs"></param>
		/// <returns></returns>
		private MibelixUmsatz GetUms(RecordSet rs, bool bSaldo, bool bSums = false, bool bMarkRead = false)
		{
			MibelixUmsatz newUms = new MibelixUmsatz();

			double dBetrag = 0;
			string sBetrag = "";
			string[] sVWZ = new string[0];

			// In short PayPal mode, fee rows return null before UmsCount is incremented, so they
			// get no row number.
			if (this.mbPayPalKonto)
			{
				if (mPayPalShort)
				{
					if (rs.GetValue("Buchungstext") == "Gebühr")
						return null;
				}
			}

			// Grunddaten holen
			newUms.ID = rs.GetLong("ID");
			newUms.UmbID = rs.GetLong("UmbID");
			newUms.KontoID = rs.GetLong("KontoID");
			// The bSaldo argument is replaced by a check for this row's own account, so lists that
			// mix accounts respect each account's right.
			bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, newUms.KontoID);
			newUms.Datei = rs.GetValue("Datei");
			newUms.Flags = rs.GetLong("Flags");
			newUms.Steuer = rs.GetLong("Steuer");
			newUms.FlagToolTip = GetFlagToolTip(newUms.Flags, newUms.Datei);

			newUms.EditStatus = rs.GetLong("EditStatus");
			// The split state comes from the _Split bit of EditStatus. Split rows show their split
			// parts instead of details.
			newUms.IsSplit = (newUms.EditStatus & (int)UmsEditStatus._Split) == (int)UmsEditStatus._Split ? true : false;
			newUms.VisIsSplit = newUms.IsSplit ? Visibility.Visible : Visibility.Collapsed;
			newUms.ShowDetails = !newUms.IsSplit;
			newUms.VisShowDetails = newUms.ShowDetails ? Visibility.Visible : Visibility.Collapsed;

			newUms.BuchungsID = rs.GetValue("BuchungsID");
			newUms.Buchungsdatum = rs.GetValue("Buchungsdatum");
			newUms.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
			newUms.Kategorie = rs.GetLong("Kategorie");
			// Split rows get a fixed category name; KatFullName is filled later from the names of
			// their split parts.
			if (newUms.IsSplit)
				newUms.KatName = "(Splitbuchung)";
			else
			{
				newUms.KatName = Global.gKat.NameByID(newUms.Kategorie);
				newUms.KatFullName = Global.gKat.FullName(newUms.Kategorie);
			}

			// Name holds tab-separated parts. Short mode shows the first part; otherwise the parts
			// are joined with spaces. Example: "A\tB" gives "A" or "A B".
			string[] sNames = rs.GetValue("Name").Split('\t');
			if (this.mbUmsNameKurz)
			{
				if (sNames != null)
					newUms.Name = sNames[0];
			}
			else
				newUms.Name = string.Join(" ", sNames);
			newUms.FullName = rs.GetValue("Name").Replace('\t', ' ');

			sVWZ = rs.GetValue("VWZ").Split('\t');

			// In short or extended-details mode only the first VWZ part goes here; AddDetails
			// shows the remaining parts as detail rows.
			if (this.mbUmsVWZKurz || bUmsShowDetailsExtended)
			{
				newUms.Verwendungszweck = sVWZ[0];
			}
			else
			{
				newUms.Verwendungszweck = string.Join(" ", sVWZ);
			}
			// The tooltip puts each VWZ part on its own line.
			newUms.VWZToolTip = rs.GetValue("VWZ").Replace('\t'.ToString(), "\r\n");
			newUms.VWZToolTipNull = newUms.VWZToolTip;
			newUms.Notiz = rs.GetValue("Notiz");

			newUms.BetragAsString = rs.GetValue("Betrag");
			dBetrag = MibelixProcs.BetragWert(newUms.BetragAsString);

			// A zero or positive amount goes to Haben, a negative one to Soll; Betrag always keeps
			// the signed value.
			if (dBetrag >= 0.0)
				newUms.Haben = dBetrag;
			else
				newUms.Soll = dBetrag;
			newUms.Betrag = dBetrag;

			newUms.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));

			sBetrag = rs.GetValue("SaldoNach");
			newUms.Saldo = MibelixProcs.BetragWert(sBetrag);
			newUms.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
			// An empty SaldoNach shows as blank. Without the ShowKontoStand right, the placeholder
			// BETRAG_NO_SHOW is shown instead.
			if (bSaldo)
			{
				if (string.IsNullOrEmpty(sBetrag))
					newUms.SaldoShow = "";
				else
					newUms.SaldoShow = newUms.Saldo.ToString();
			}
			else
			{
				newUms.SaldoShow = Global.BETRAG_NO_SHOW;
			}

			newUms.Währung = rs.GetValue("Währung");
            newUms.Buchungstext = rs.GetValue("BuchungsText");
			newUms.Kontonummer = rs.GetValue("Kontonummer");
			newUms.BLZ_Konto = rs.GetValue("BLZ_Konto");
			newUms.Primanota = rs.GetValue("Primanota");
			newUms.EndToEndID = rs.GetValue("EndToEndID");
			newUms.GVCode = rs.GetValue("GVCode");
			newUms.IsRead = rs.GetLong("LeseStatus");
			newUms.Kostenstelle = rs.GetLong("Kostenstelle");
			newUms.AuszugNummer = rs.GetLong("AuszugNummer");
			newUms.SeitenNummer = rs.GetLong("SeitenNummer");

			// Post-increment numbers the rows 0, 1, 2 in reading order. The callers reset UmsCount
			// to 0 before their loops.
			newUms.RowNumber = this.UmsCount++;
			newUms.IsEmpty = false;
			newUms.VisIsEmpty = Visibility.Collapsed;
			newUms.IsNotEmpty = !newUms.IsSplit;
			newUms.IsAuswertung = !string.IsNullOrEmpty(rs.GetValue("AuswDatum"));
			newUms.VisIsExpanded = Visibility.Collapsed;

			// Negative amounts add to gAusgaben and the rest to gEinnahmen. Example: -20 and 50
			// give -20 and 50. In ascending order, every row overwrites gEndSaldo with its own
			// SaldoNach.
			if (bSums)
			{
				if (dBetrag < 0.0)
					Global.gAusgaben += dBetrag;
				else
					Global.gEinnahmen += dBetrag;

				if (this.mbColSortAsc)
					Global.gEndSaldo = newUms.Saldo;
			}

			if (newUms.IsSplit)
			{
				string sKatName = "";
				newUms.SplitBuchungen = this.AddSplitBuchungen(newUms.KontoID, newUms.BuchungsID, ref sKatName);
				newUms.KatFullName = sKatName;
				// Each split part counts as one more detail row.
				this.mAnzDetailRows += newUms.SplitBuchungen.Count;
			}

			newUms.Details = this.AddDetails(newUms, sNames, sVWZ);
			// In extended mode a row can expand only if it has detail lines and mbCanExpand is
			// set.
			if (bUmsShowDetailsExtended)
				newUms.CanExpand = newUms.Details.Count > 0 && this.mbCanExpand;
			else
				newUms.CanExpand = this.mbCanExpand;
			newUms.VisCanExpand = newUms.CanExpand ? Visibility.Visible : Visibility.Collapsed;

			newUms.ShowDetails = this.bUmsShowDetails && !newUms.IsSplit;
			newUms.VisShowDetails = newUms.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
			newUms.ShowDetailsExtended = this.bUmsShowDetailsExtended && !newUms.IsSplit;
			newUms.VisShowDetailsExtended = newUms.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed;

			// The detail width is DetailsWidth minus 3, the same margin the empty placeholder
			// uses.
			newUms.DetailWidth = DetailsWidth - 3;

			return newUms;
		}

		/// <summary>
		/// Collects the split parts of one booking from mRSZusatz. It relies on the two Find calls
		/// leaving the cursor on the first matching row. Reading stops at EOF or when the next
		/// row's BuchungsID differs, so a booking's parts must be adjacent.
		/// </summary>
		private List<MibelixSplitBuchung> AddSplitBuchungen(int KontoID, string buchID, ref string KatFullName)
		{
			List<MibelixSplitBuchung> lNew = new List<MibelixSplitBuchung>();
			MibelixSplitBuchung sb = new MibelixSplitBuchung();
			KatFullName = "";

			this.mRSZusatz.MoveFirst();
			this.mRSZusatz.Find("KontoID", KontoID.ToString());
			this.mRSZusatz.Find("BuchungsID", buchID);

			while (!this.mRSZusatz.EOF)
			{
				sb = new MibelixSplitBuchung();
				sb.ID = this.mRSZusatz.GetLong("ID");
				sb.Kategorie = this.mRSZusatz.GetLong("Kategorie");
				sb.KatName = Global.gKat.NameByID(sb.Kategorie);
				// The category names are joined line by line.
				KatFullName += sb.KatName + "\r\n";
				//=======================================================================
				// Kostenstellen für Splitbuchung ignorieren, da nicht genutzt
				//=======================================================================
				sb.Kostenstelle = this.mRSZusatz.GetLong("Kostenstelle");
				sb.KostenstelleName = "";

				sb.Name = this.mRSZusatz.GetValue("Name");
				sb.VWZ = this.mRSZusatz.GetValue("VWZ");
				sb.Betrag = this.mRSZusatz.GetValue("Betrag");
				double dBetrag = MibelixProcs.BetragWert(sb.Betrag);
				if (dBetrag >= 0.0)
				{
					sb.Haben = sb.Betrag;
					sb.Soll = "";
				}
				else
				{
					sb.Soll = sb.Betrag;
					sb.Haben = "";
				}

				sb.IBAN = this.mRSZusatz.GetValue("Kontonummer");
				sb.BetragAsDouble = MibelixProcs.BetragWert(this.mRSZusatz.GetValue("Betrag"));

				sb.Notiz = this.mRSZusatz.GetValue("Notiz");

				lNew.Add(sb);

				this.mRSZusatz.MoveNext();
				if (this.mRSZusatz.GetValue("BuchungsID") != buchID)
				{
					break;			// wir haben alle...
				}
			}
			// The trailing "\r\n" is dropped. Example: "A\r\nB\r\n" becomes "A\r\nB".
			if (KatFullName.Length > 2)
				KatFullName = KatFullName.Substring(0, KatFullName.Length - 2);
			return lNew;
		}

		private List<MibelixUmsatzDetails> AddDetails(MibelixUmsatz ums, string[] arrName, string[] arrVWZ)
		{
			List<MibelixUmsatzDetails> details = new List<MibelixUmsatzDetails>();
			MibelixUmsatzDetails aus = new MibelixUmsatzDetails();

			// The number of detail rows is UmsZeilen minus 1 if UmsZeilen is set, else the number
			// of VWZ parts minus 1. Example: VWZ "a\tb\tc" with UmsZeilen 0 gives 2 rows, showing
			// "b" and "c". An empty VWZ gives one part and therefore no rows.
			int Rows = this.UmsZeilen > 0 ? this.UmsZeilen - 1 : arrVWZ.Length - 1;

			for (int row = 0; row < Rows; row++)
			{
				aus = new MibelixUmsatzDetails();
				// Each detail row adds 2 to mAnzDetailRows, here and again inside its case. A
				// non-split booking adds 3 more. In the example above that makes 4 + 3 = 7.
				this.mAnzDetailRows++;

				switch (row)
				{
					// The first detail row shows the parent category, the second Name part and the
					// second VWZ part.
					case 0:
						aus.KatName = Global.gKat.ParentName(ums.Kategorie);
						aus.Name = arrName.Length > 1 ? arrName[1] : "";
						aus.VWZ = arrVWZ.Length > 1 ? arrVWZ[1] : "";
						details.Add(aus);
						this.mAnzDetailRows++;
						break;
					// The second detail row shows the booking text, account number and BLZ, and
					// the third VWZ part.
					case 1:
						aus.KatName = ums.Buchungstext;
						aus.Name = ums.Kontonummer + "/" + ums.BLZ_Konto;
						aus.VWZ = arrVWZ.Length > 2 ? arrVWZ[2] : "";
						details.Add(aus);
						this.mAnzDetailRows++;
						break;
					default:
						// Each later row shows VWZ part row + 1, or blank when the VWZ has fewer
						// parts.
						aus.VWZ = arrVWZ.Length > row + 1 ? arrVWZ[row + 1] : "";
						details.Add(aus);
						this.mAnzDetailRows++;
						break;
				}
				aus.KtoColumnVis = this.visKontoColumnVisibility;
			}
			if (!ums.IsSplit)
				mAnzDetailRows += 3;
			return details;
		}

		private string GetKostenstelle(int ID)
		{
			// Looks up a cost centre name by ID and returns "" if there is no match; the record
			// set is disposed by the using block.
			using (RecordSet rs = new RecordSet("select * from Kostenstellen where ID = " + ID.ToString(), this.mDB))
			{
				rs.MoveFirst();
				if (!rs.EOF)
				{
					return rs.GetValue("Name");
				}
			}
			return "";
		}
		#endregion

		/// <summary>
		/// Builds a row for filter results. With bZusatz the record is a split part: EditStatus is
		/// not read, so IsSplit stays false. Its category is used directly, it is marked IsZusatz,
		/// and UmsID is set to the given ID.
		/// </summary>
		private MibelixUmsatz GetFilterUms(RecordSet rs, bool bSaldo, bool bSums = false, bool bZusatz = false, int ID = 0)
		{
			MibelixUmsatz newUms = new MibelixUmsatz();
			double dBetrag = 0;
			string sBetrag = "";

			// In Basis mode, rows older than 90 days return a merged placeholder at once, without
			// a row number and without adding to the totals.
			if (this.mbBasis)
			{
				int Basis = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-90)));
				string sDat = rs.GetValue("Buchungsdatum");
				int iDate = MibelixProcs.StringToInt(sDat);
				if (iDate < Basis)
				{
					newUms = new MibelixUmsatz();
					newUms.IsMerged = true;
					newUms.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(sDat) + " : " + Global.UMS_HIDE_TEXT;
					return newUms;
				}
			}

			newUms.KontoID = rs.GetLong("KontoID");
			bSaldo = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowKontoStand, newUms.KontoID);
			newUms.BuchungsID = rs.GetValue("BuchungsID");
			newUms.Buchungsdatum = rs.GetValue("Buchungsdatum");
			newUms.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
			newUms.Kategorie = rs.GetLong("Kategorie");

			if (!bZusatz)
			{
				newUms.EditStatus = rs.GetLong("EditStatus");
				newUms.IsSplit = (newUms.EditStatus & (int)UmsEditStatus._Split) == (int)UmsEditStatus._Split ? true : false;
			}

			if (newUms.IsSplit && !bZusatz)
			{
				newUms.KatName = "(Splitbuchung)";
				newUms.KatFullName = "(Splitbuchung)";
			}
			else
			{
				newUms.KatName = Global.gKat.NameByID(newUms.Kategorie);
				newUms.KatFullName = Global.gKat.FullName(newUms.Kategorie);
			}

			string[] sNames = rs.GetValue("Name").Split('\t');
			if (this.mbUmsNameKurz)
			{
				if (sNames != null)
					newUms.Name = sNames[0];
			}
			else
				newUms.Name = string.Join(" ", sNames);
			newUms.FullName = rs.GetValue("Name").Replace('\t', ' ');

			string[] sVWZ = rs.GetValue("VWZ").Split('\t');
			if (this.mbUmsVWZKurz)
			{
				newUms.Verwendungszweck = sVWZ[0];
			}
			else
			{
				newUms.Verwendungszweck = string.Join(" ", sVWZ);
			}
			newUms.Notiz = rs.GetValue("Notiz");

			newUms.BetragAsString = rs.GetValue("Betrag");
			sBetrag = bZusatz ? "(Splitbuchung)" : rs.GetValue("SaldoNach");
			newUms.Saldo = MibelixProcs.BetragWert(sBetrag);
			dBetrag = MibelixProcs.BetragWert(newUms.BetragAsString);
			if (dBetrag >= 0.0)
				newUms.Haben = dBetrag;
			else
				newUms.Soll = dBetrag;
			newUms.Betrag = dBetrag;

			// Split parts always show "(Splitbuchung)" as their balance. Unlike in GetUms, a
			// booking with an empty SaldoNach also shows "(Splitbuchung)" here instead of a blank.
			if (bZusatz)
			  newUms.SaldoShow = "(Splitbuchung)";
			else
			{
			if (bSaldo)
			{
				if (string.IsNullOrEmpty(sBetrag))
					newUms.SaldoShow = "(Splitbuchung)";
				else
					newUms.SaldoShow = newUms.Saldo.ToString();
			}
			else
			{
				newUms.SaldoShow = Global.BETRAG_NO_SHOW;
			}
			}

            if (!bZusatz)
			{
				newUms.ID = rs.GetLong("ID");
				newUms.UmbID = rs.GetLong("UmbID");
				newUms.Datei = rs.GetValue("Datei");
				newUms.Flags = rs.GetLong("Flags");
				newUms.FlagToolTip = GetFlagToolTip(newUms.Flags, newUms.Datei);

				newUms.EditStatus = rs.GetLong("EditStatus");
				newUms.ShowDetails = !newUms.IsSplit;
				newUms.VisShowDetails = newUms.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
				newUms.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));
				newUms.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
				newUms.Währung = rs.GetValue("Währung");

				newUms.Buchungstext = rs.GetValue("BuchungsText");
				newUms.Kontonummer = rs.GetValue("Kontonummer");
				newUms.BLZ_Konto = rs.GetValue("BLZ_Konto");
				newUms.Primanota = rs.GetValue("Primanota");
				newUms.EndToEndID = rs.GetValue("EndToEndID");
				newUms.GVCode = rs.GetValue("GVCode");
				newUms.IsRead = rs.GetLong("LeseStatus");
				newUms.Kostenstelle = rs.GetLong("Kostenstelle");
				newUms.AuszugNummer = rs.GetLong("AuszugNummer");
				newUms.SeitenNummer = rs.GetLong("SeitenNummer");

				if (newUms.IsSplit)
				{
					string sKatName = "";
					newUms.SplitBuchungen = this.AddSplitBuchungen(newUms.KontoID, newUms.BuchungsID, ref sKatName);
					newUms.KatFullName = sKatName;
				}
			}
			else
			{
				newUms.Buchungstext = rs.GetValue("BuchungsText");
				newUms.Kontonummer = rs.GetValue("Kontonummer");
				newUms.BLZ_Konto = rs.GetValue("BLZ_Konto");

				newUms.IsZusatz = true;
				newUms.UmsID = ID;
				newUms.ID = rs.GetLong("ID");
			}

			newUms.RowNumber = this.UmsCount++;
			newUms.IsEmpty = false;
			newUms.VisIsEmpty = Visibility.Collapsed;
			newUms.IsNotEmpty = !newUms.IsSplit;

			newUms.Details = this.AddDetails(newUms, sNames, sVWZ);
			// Here the expand state depends only on whether detail rows exist; mbCanExpand is not
			// checked.
			newUms.CanExpand = newUms.Details.Count > 0;
			newUms.VisCanExpand = newUms.CanExpand ? Visibility.Visible : Visibility.Collapsed;

			newUms.ShowDetails = this.bUmsShowDetails && !newUms.IsSplit;
			newUms.ShowDetailsExtended = this.bUmsShowDetailsExtended && !newUms.IsSplit;
			newUms.VisShowDetailsExtended = newUms.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed;
			newUms.VisShowDetails = newUms.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
			// VisIsExpanded follows IsExpanded as set on the new object.
			newUms.VisIsExpanded = newUms.IsExpanded ? Visibility.Visible : Visibility.Collapsed;

			// The totals are updated the same way as in GetUms.
			if (bSums)
			{
				if (dBetrag < 0.0)
					Global.gAusgaben += dBetrag;
				else
					Global.gEinnahmen += dBetrag;

				if (this.mbColSortAsc)
					Global.gEndSaldo = newUms.Saldo;
			}

			return newUms;
		}
	}
}
