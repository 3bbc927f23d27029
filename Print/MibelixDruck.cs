/*
 * Turns accounts, transactions or DataTable rows into rows of cell text, lays them out as a WPF
 * FlowDocument table and prints it through PrintDialog. Each public entry point first picks its
 * columns with DruckSpalten, which copies them. It then maps every item to a Zeile with one text
 * per column, in column order, or to a Textzeile that spans all columns. Drucke shows the printer
 * dialog, and only after it is confirmed does ErstelleDokument build the page: header lines, block
 * header, table, sums, footer. The static Columns list serves GetAlignment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Print
{
    /// <summary>
    /// Druckt Tabellen (Konten, Umsätze, Listen) über den Druckdialog von WPF: die Spalten mit
    /// Druckbreite (GridColumn.DruckWidth in Prozent; ohne Wahl die sichtbaren Spalten), darüber
    /// Kopfzeilen und Blockkopf, darunter Summen und Fußzeilen.
    /// </summary>
    public static class MibelixDruck
    {
        private static List<GridColumn> mColumns = new List<GridColumn>();

        /// <summary>Die Spalten, deren Ausrichtung GetAlignment liefert.</summary>
        public static List<GridColumn> Columns
        {
            get { return mColumns; }
            // A null assignment becomes an empty list, so GetAlignment can always enumerate
            // mColumns.
            set { mColumns = value ?? new List<GridColumn>(); }
        }

        /// <summary>
        /// Die Ausrichtung der Spalte mit der Überschrift sHeader (links, wenn es sie nicht gibt).
        /// </summary>
        public static eHorizontalAlignment GetAlignment(string sHeader)
        {
            // Matches on the column Name, not on Binding. When several columns share a name, the
            // first one wins.
            GridColumn gc = mColumns.FirstOrDefault(c => c.Name == sHeader);
            return gc == null ? eHorizontalAlignment.Left : (eHorizontalAlignment)gc.Align;
        }

        #region Konten
        /// <summary>
        /// Die Konten ohne Zwischensummen, mit Gesamtsaldo.
        /// </summary>
        public static void DruckKonten(DataGrid grd, DruckOptionen opt, Konten konten, List<GridColumn> cols,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme)
        {
            // Drops subtotal rows, so only plain accounts and the grand total rows are printed.
            DruckKontenListe(grd, opt, konten.Where(k => !k.isZWSumme), cols, BlockHeader, Header, Footer, sSumme);
        }

        /// <summary>
        /// Die Konten nach Gruppen, mit den Zwischensummen der Gruppen.
        /// </summary>
        public static void DruckKontenGruppiert(DataGrid grd, DruckOptionen opt, Konten konten, List<GridColumn> cols,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme)
        {
            DruckKontenListe(grd, opt, konten, cols, BlockHeader, Header, Footer, sSumme);
        }

        private static void DruckKontenListe(DataGrid grd, DruckOptionen opt, IEnumerable<clsKonto> konten, List<GridColumn> cols,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme)
        {
            // The update and action columns hold controls, not values, so they are never printed.
            List<GridColumn> druck = DruckSpalten(cols).Where(c => c.Name != "Aktualisieren" && c.Name != "Aktionen").ToList();
            List<Zeile> zeilen = new List<Zeile>();
            foreach (clsKonto k in konten)
            {
                // When printing the marked rows, only the single SelectedItem of the grid is kept.
                // Grand total rows stay, so the printout still ends with the overall balance.
                if (opt != null && opt.Bereich == DruckBereich.Markierung && grd.SelectedItem != k && !k.isGesSumme) continue;
                // Subtotal and grand total rows print in bold.
                Zeile z = new Zeile { Fett = k.isZWSumme || k.isGesSumme };
                foreach (GridColumn gc in druck) z.Zellen.Add(KontoWert(k, gc.Name));
                zeilen.Add(z);
            }
            Drucke(grd, opt, druck, zeilen, BlockHeader, Header, Footer, sSumme, "Kontenübersicht");
        }

        /// <summary>
        /// Any column name not listed here prints as an empty cell, so the row still has one cell
        /// per column.
        /// </summary>
        private static string KontoWert(clsKonto k, string sSpalte)
        {
            switch (sSpalte)
            {
                case "Konto": return k.Kontoname;
                case "Stand": return MibelixProcs.ConvHbci2DateString(k.Stand);
                case "Uhrzeit": return MibelixProcs.ConvTime2String(k.Uhrzeit);
                case "Saldo": return k.SaldoShow;
                case "IBAN": return k.IBAN;
                case "BIC": return k.BIC;
                default: return "";
            }
        }
        #endregion

        #region Umsätze
        /// <summary>
        /// Umsätze drucken: bei DruckBereich.Markierung die mit IsSelected (die Zeilennummern
        /// selRows geben dann die Reihenfolge nicht vor), mit bAsc in umgekehrter Reihenfolge der
        /// Liste; mehrzeilig auch Teile von Splitbuchungen und Details. Als Auszug mit Anfangs- und
        /// Endsaldo. dt (die Spalten der Tabelle) bestimmt, welche Spalten Zahlen sind.
        /// </summary>
        public static void DruckUms(DataGrid grd, Umsaetze umsaetze, DataTable dt, DruckOptionen opt, List<int> selRows,
            List<GridColumn> cols, string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme, bool bAsc)
        {
            // The expand and flag columns are skipped, selected by Binding rather than Name.
            List<GridColumn> druck = DruckSpalten(cols).Where(c => c.Binding != "Expand" && c.Binding != "Flags").ToList();
            List<MibelixUmsatz> liste = umsaetze.Where(u => !u.IsEmpty).ToList();
            // The list is reversed before the selection filter and before the balances are read.
            // Anfangssaldo and Endsaldo therefore come from the first and last entries in printed
            // order.
            if (bAsc) liste.Reverse();
            if (opt != null && opt.Bereich == DruckBereich.Markierung)
                liste = liste.Where(u => u.IsSelected || (selRows != null && selRows.Contains(u.RowNumber))).ToList();
            bool bMehrzeilig = opt != null && !opt.Einzeilig;
            bool bKatFull = MibelixOption.Flag.DruckUmsKatFull;
            List<Zeile> zeilen = new List<Zeile>();
            bool bAuszug = opt != null && opt.Darstellung == DruckDarstellung.Auszug;
            // The opening balance is the SaldoVor of the first printed entry. It is left out when
            // nothing remains to print.
            if (bAuszug && liste.Count > 0)
                zeilen.Add(Textzeile("Anfangssaldo: " + MibelixProcs.FormatBetragOut(liste[0].SaldoVor) + " " + liste[0].Währung));
            foreach (MibelixUmsatz u in liste)
            {
                Zeile z = new Zeile();
                // Merged entries print as one full-width line of their base text. They get no
                // column cells, splits or details.
                if (u.IsMerged)
                {
                    zeilen.Add(Textzeile(u.BasisUmsText.Trim()));
                    continue;
                }
                foreach (GridColumn gc in druck) z.Zellen.Add(UmsWert(u, gc.Name, bKatFull));
                zeilen.Add(z);
                // In one-line mode each entry ends after its column row.
                if (!bMehrzeilig) continue;
                // Split parts take priority: an entry with split bookings never prints its
                // details. Each part goes on a small indented line, for example "    Food: Shop
                // text  " followed by the formatted amount.
                if (u.IsSplit && u.SplitBuchungen != null)
                {
                    foreach (MibelixSplitBuchung sb in u.SplitBuchungen)
                        zeilen.Add(Textzeile("    " + sb.KatName + ": " + sb.Name + " " + sb.VWZ + "  " + MibelixProcs.FormatBetragOut(sb.BetragAsDouble), true));
                }
                else if (u.Details != null)
                {
                    foreach (MibelixUmsatzDetails d in u.Details)
                    {
                        // Empty parts are dropped before joining with two spaces. A detail with
                        // all three parts empty adds no line.
                        string s = string.Join("  ", new[] { d.KatName, d.Name, d.VWZ }.Where(x => !string.IsNullOrEmpty(x)));
                        if (s != "") zeilen.Add(Textzeile("    " + s, true));
                    }
                }
            }
            if (bAuszug && liste.Count > 0)
            {
                MibelixUmsatz letzter = liste[liste.Count - 1];
                // The closing balance is the Saldo of the last printed entry, in that entry's
                // currency.
                zeilen.Add(Textzeile("Endsaldo: " + MibelixProcs.FormatBetragOut(letzter.Saldo) + " " + letzter.Währung));
            }
            if (dt != null)
            {
                foreach (GridColumn gc in druck)
                {
                    // Decimal columns that would print left-aligned are switched to the right.
                    // This changes only the copies from DruckSpalten, and it takes effect because
                    // alignment is read later, in ErstelleDokument.
                    if (dt.Columns.Contains(gc.Name) && dt.Columns[gc.Name].DataType == typeof(decimal) && gc.Align == (int)eHorizontalAlignment.Left)
                        gc.Align = (int)eHorizontalAlignment.Right;
                }
            }
            Drucke(grd, opt, druck, zeilen, BlockHeader, Header, Footer, sSumme, "Umsätze");
        }

        private static string UmsWert(MibelixUmsatz u, string sSpalte, bool bKatFull)
        {
            switch (sSpalte)
            {
                case "Buchung": return MibelixProcs.ConvHbci2DateString(u.Buchungsdatum);
                case "Wert": return MibelixProcs.ConvHbci2DateString(u.Wertstellungsdatum);
                // The account ID is turned into a name with the same converter the grid binds
                // with.
                case "Konto": return new KontoIDToNameConverter().Convert(u.KontoID, typeof(string), null, null) as string;
                // The full category name is used only when the option is set and the name is not
                // empty. Otherwise the short KatName is used.
                case "Kategorie": return bKatFull && !string.IsNullOrEmpty(u.KatFullName) ? u.KatFullName : u.KatName;
                case "Name": return u.Name;
                case "Verwendungszweck": return u.Verwendungszweck;
                case "Notiz": return u.Notiz;
                case "Betrag": return MibelixProcs.FormatBetragOut(u.Betrag);
                // Debit gets the absolute value of negative amounts. For -12.5, Soll formats 12.5
                // and Haben stays empty. Zero counts as credit.
                case "Soll": return u.Betrag < 0 ? MibelixProcs.FormatBetragOut(Math.Abs(u.Betrag)) : "";
                case "Haben": return u.Betrag >= 0 ? MibelixProcs.FormatBetragOut(u.Betrag) : "";
                case "Gebühr": return u.Gebuehr == 0 ? "" : MibelixProcs.FormatBetragOut(u.Gebuehr);
                // A hidden or empty SaldoShow is printed as it is. Otherwise the numeric Saldo is
                // formatted again.
                case "Saldo": return u.SaldoShow == Global.BETRAG_NO_SHOW || string.IsNullOrEmpty(u.SaldoShow) ? u.SaldoShow : MibelixProcs.FormatBetragOut(u.Saldo);
                case "Buchungstext": return u.Buchungstext;
                case "IBAN": return u.Kontonummer;
                case "BIC": return u.BLZ_Konto;
                case "Primanota": return u.Primanota;
                case "EndToEndID": return u.EndToEndID;
                case "Kostenstelle": return u.Kostenstelle == 0 ? "" : u.Kostenstelle.ToString();
                case "Steuer": return u.Steuer == 0 ? "" : u.Steuer.ToString();
                default: return "";
            }
        }
        #endregion

        #region Listen
        /// <summary>
        /// Eine Tabelle mit Zeilen aus einer DataTable (MibelixDataGrid): alle oder die markierten.
        /// </summary>
        public static void DruckTabelle(DataGrid grd, DruckOptionen opt, List<GridColumn> cols,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme)
        {
            // These are internal helper columns of the DataTable, not data the user sees.
            List<GridColumn> druck = DruckSpalten(cols).Where(c => c.Name != "RowData" && c.Name != "RowNumber" && c.Name != "SortKey").ToList();
            // Without marking, grd.Items supplies every row in the grid's current order.
            System.Collections.IEnumerable items = opt != null && opt.Bereich == DruckBereich.Markierung
                ? (System.Collections.IEnumerable)grd.SelectedItems : grd.Items;
            List<Zeile> zeilen = new List<Zeile>();
            foreach (object o in items)
            {
                DataRowView rv = o as DataRowView;
                // Items that are not DataRowView are skipped.
                if (rv == null) continue;
                Zeile z = new Zeile();
                foreach (GridColumn gc in druck)
                {
                    // Binding is preferred when the table has such a column; otherwise the Name is
                    // used. If neither exists, the cell prints empty.
                    string sFeld = rv.Row.Table.Columns.Contains(gc.Binding) ? gc.Binding : gc.Name;
                    object v = rv.Row.Table.Columns.Contains(sFeld) ? rv.Row[sFeld] : null;
                    // DBNull and null become "". Decimals are formatted as amounts through a
                    // double conversion.
                    string s = v == null || v == DBNull.Value ? "" : v is decimal ? MibelixProcs.FormatBetragOut((double)(decimal)v) : v.ToString();
                    // Only 8-character texts in DATE columns are converted. Other lengths print
                    // unchanged.
                    if ((gc.Type & ColumnTypes.DATE) == ColumnTypes.DATE && s.Length == 8) s = MibelixProcs.ConvHbci2DateString(s);
                    z.Zellen.Add(s);
                }
                zeilen.Add(z);
            }
            // The job title is the first header line, or "Tabelle" when there is no header.
            Drucke(grd, opt, druck, zeilen, BlockHeader, Header, Footer, sSumme, Header != null && Header.Length > 0 ? Header[0] : "Tabelle");
        }
        #endregion

        #region Drucken
        /// <summary>
        /// A row is either one text per print column, or, when Text is not null, a single line
        /// across all columns. ErstelleDokument relies on Zellen having exactly as many entries as
        /// there are columns.
        /// </summary>
        private class Zeile
        {
            public List<string> Zellen = new List<string>();
            public bool Fett;
            /// <summary>Eine Zeile über alle Spalten (Saldo, Details).</summary>
            public string Text;
            public bool Klein;
        }

        private static Zeile Textzeile(string sText, bool bKlein = false)
        {
            return new Zeile { Text = sText, Klein = bKlein };
        }

        /// <summary>
        /// Die gedruckten Spalten (Kopien): gewählte Druckbreite > 0, ohne Wahl (negativ) die
        /// sichtbaren; nach der Position geordnet.
        /// </summary>
        private static List<GridColumn> DruckSpalten(List<GridColumn> cols)
        {
            List<GridColumn> liste = new List<GridColumn>();
            if (cols == null) return liste;
            // Sorting by Index gives the printed columns the grid's display order.
            foreach (GridColumn gc in cols.OrderBy(c => c.Index))
            {
                if (string.IsNullOrEmpty(gc.Name)) continue;
                // Copies, so that print-only changes (alignment) do not reach the saved layout.
                if (gc.DruckWidth > 0 || (gc.DruckWidth < 0 && (gc.Flag & 1) == 1))
                    liste.Add(new GridColumn { Name = gc.Name, Binding = gc.Binding, Index = gc.Index, Width = gc.Width, Unit = gc.Unit,
                        Flag = gc.Flag, Type = gc.Type, Align = gc.Align, DruckWidth = gc.DruckWidth });
            }
            return liste;
        }

        private static void Drucke(DataGrid grd, DruckOptionen opt, List<GridColumn> spalten, List<Zeile> zeilen,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme, string sTitel)
        {
            // Without columns the table would be empty, so the user is told, and no printer dialog
            // opens.
            if (spalten.Count == 0)
            {
                MessageBox.Show("Es ist keine Spalte zum Drucken gewählt.", "Drucken", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            PrintDialog dlg = new PrintDialog();
            // Without options the page is portrait.
            dlg.PrintTicket.PageOrientation = opt == null || opt.Hochformat ? PageOrientation.Portrait : PageOrientation.Landscape;
            // A cancelled dialog returns before the document is built.
            if (dlg.ShowDialog() != true) return;

            // The print font is one point below the grid's font, but never under 8. A grid at 12
            // prints at 11, a grid at 8 prints at 8, and no grid gives 11.
            FlowDocument doc = ErstelleDokument(grd == null ? 11 : Math.Max(8, grd.FontSize - 1), spalten, zeilen, BlockHeader, Header, Footer, sSumme);
            doc.PageWidth = dlg.PrintableAreaWidth;
            doc.PageHeight = dlg.PrintableAreaHeight;
            // A column width equal to the page width keeps the FlowDocument in one text column
            // instead of splitting the page.
            doc.ColumnWidth = dlg.PrintableAreaWidth;
            // 48 device-independent units are half an inch on every side.
            doc.PagePadding = new Thickness(48);
            dlg.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, MibelixOption.PROGRAMMNAME + " - " + sTitel);
        }

        /// <summary>
        /// Das Dokument: Kopfzeilen, Blockkopf, Tabelle, Summen, Fußzeilen.
        /// </summary>
        private static FlowDocument ErstelleDokument(double dFont, List<GridColumn> spalten, List<Zeile> zeilen,
            string[] BlockHeader, string[] Header, string[] Footer, string[] sSumme)
        {
            FlowDocument doc = new FlowDocument();
            doc.FontFamily = new FontFamily("Segoe UI");
            doc.FontSize = dFont;
            Absaetze(doc, Header, dFont + 4, FontWeights.Bold);
            Absaetze(doc, BlockHeader, dFont, FontWeights.SemiBold);

            Table t = new Table { CellSpacing = 0 };
            // Only chosen print widths count toward this sum.
            int iSumme = spalten.Sum(c => c.DruckWidth > 0 ? c.DruckWidth : 0);
            foreach (GridColumn gc in spalten)
            {
                // With chosen widths, an unchosen column gets an equal share of 100 through
                // integer division. For widths 50, 30 and -1, iSumme is 80 and the third column
                // gets 100/3 = 33, giving star ratios 50:30:33. With no chosen width, the screen
                // Width is used, at least 1.
                double anteil = gc.DruckWidth > 0 ? gc.DruckWidth : Math.Max(1, iSumme > 0 ? 100 / spalten.Count : gc.Width);
                t.Columns.Add(new TableColumn { Width = new GridLength(anteil, GridUnitType.Star) });
            }
            TableRowGroup rg = new TableRowGroup();
            // The header row repeats the column names, bold on a light background, aligned like
            // their columns.
            TableRow kopf = new TableRow { FontWeight = FontWeights.Bold, Background = new SolidColorBrush(Color.FromRgb(0xEE, 0xF2, 0xF7)) };
            foreach (GridColumn gc in spalten) kopf.Cells.Add(Zelle(gc.Name, gc.Align));
            rg.Rows.Add(kopf);
            foreach (Zeile z in zeilen)
            {
                TableRow r = new TableRow();
                if (z.Text != null)
                {
                    TableCell c = Zelle(z.Text, 0);
                    // A text row spans every column, so balance and detail lines ignore the column
                    // grid.
                    c.ColumnSpan = spalten.Count;
                    if (z.Klein) c.FontSize = dFont - 1;
                    r.Cells.Add(c);
                }
                else
                {
                    for (int i = 0; i < spalten.Count; i++) r.Cells.Add(Zelle(z.Zellen[i], spalten[i].Align));
                }
                // Bold is set on the whole row, so it also applies to text rows.
                if (z.Fett) r.FontWeight = FontWeights.Bold;
                rg.Rows.Add(r);
            }
            t.RowGroups.Add(rg);
            doc.Blocks.Add(t);
            Absaetze(doc, sSumme, dFont, FontWeights.Bold);
            Absaetze(doc, Footer, dFont - 1, FontWeights.Normal);
            return doc;
        }

        private static TableCell Zelle(string sText, int align)
        {
            // A null text prints as an empty cell.
            Paragraph p = new Paragraph(new Run(sText ?? "")) { Margin = new Thickness(2, 1, 2, 1) };
            switch (align)
            {
                case (int)eHorizontalAlignment.Right: p.TextAlignment = TextAlignment.Right; break;
                case (int)eHorizontalAlignment.Center: p.TextAlignment = TextAlignment.Center; break;
                default: p.TextAlignment = TextAlignment.Left; break;
            }
            // Only a thin bottom border separates the rows.
            return new TableCell(p) { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 0.5) };
        }

        private static void Absaetze(FlowDocument doc, string[] zeilen, double dFont, FontWeight fw)
        {
            // A null array or a null entry adds no paragraph.
            if (zeilen == null) return;
            foreach (string s in zeilen)
            {
                if (s == null) continue;
                doc.Blocks.Add(new Paragraph(new Run(s)) { FontSize = dFont, FontWeight = fw, Margin = new Thickness(0, 0, 0, 4) });
            }
        }
        #endregion
    }
}
