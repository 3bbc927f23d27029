/*
 * Start page that combines the account list, an income and expense chart, the payment panel, two
 * configurable tables and a notes text in a dock layout. The constructor moves the controls
 * declared in XAML into a new StackPanel and hands it to start.Init. Aktualisiere refills each
 * part from User.Db in turn, and it also runs after an account change and after the customise
 * dialog. Clicks in the account grid are dispatched on a string key to fetches, payments and
 * account dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Mibelix.Syleno.Auswertung;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.DockControls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// Die Startseite: Konten, die Einnahmen und Ausgaben der letzten Monate, der
    /// Zahlungsverkehr, zwei Tabellen nach Wahl (eStartGrid) und Hinweise, angeordnet wie der
    /// Benutzer sie eingerichtet hat (MibelixStartSeite).
    /// </summary>
    public partial class pageUebersicht : MibelixPageBase
    {
        /// <summary>
        /// Number of months in the chart, ending with the current month.
        /// </summary>
        private const int MONATE_GRAFIK = 6;

        public pageUebersicht()
        {
            InitializeComponent();
            Page = MibelixOption.mibelixPages.START;
            Zahlung.Page = MibelixOption.mibelixPages.ZAHLUNG;
            // The XAML panel is emptied before its controls are added to the new one, because a
            // WPF element can have only one logical parent; adding them without clearing would
            // throw.
            sp.Children.Clear();
            sp = new StackPanel();
            sp.Children.Add(Konten);
            sp.Children.Add(Grafik);
            sp.Children.Add(Zahlung);
            sp.Children.Add(Daten1);
            sp.Children.Add(Daten2);
            sp.Children.Add(Hinweise);
            // start receives the panel with all six parts; ZeigeTabelle later finds the dock items
            // again by their keys.
            start.Init(sp);
        }

        public override void Aktualisiere()
        {
            // Without an open database nothing is refreshed and the parts keep their previous
            // contents.
            if (User.Db == null) return;
            Konten.Initialise(User.Konten.Items.ToList(), Global.Images, User.Db);
            Konten.Fill();
            ZeigeGrafik();
            Zahlung.Refresh();
            // The kind of each table and its month span come from the user's settings.
            ZeigeTabelle(Daten1, "Daten1", MibelixOption.Setting.StartGrid1, MibelixOption.Setting.StartMonate1);
            ZeigeTabelle(Daten2, "Daten2", MibelixOption.Setting.StartGrid2, MibelixOption.Setting.StartMonate2);
            ZeigeHinweise();
        }

        public override void KontoChanged()
        {
            Aktualisiere();
        }

        /// <summary>
        /// Druckt die Kontenübersicht mit den im Druckdialog gewählten Spalten.
        /// </summary>
        public override void Drucken()
        {
            // Portrait is the default; the options dialog may change it through ref, and printing
            // happens only if the dialog returns true.
            bool bHoch = true;
            if (Konten.ZeigeDruckOptions(ref bHoch))
                Konten.Druck(new DruckOptionen { Hochformat = bHoch }, new[] { "Kontenübersicht" }, null, clsDruck.GetFooter(), null);
        }

        /// <summary>
        /// Der Dialog zum Anpassen der Startseite (Elemente, Vorlagen, Tabellen).
        /// </summary>
        public void StartAnpassen()
        {
            // The page refreshes only when Anpassen returns true.
            if (start.Anpassen(User.Konten, User.Db)) Aktualisiere();
        }

        private void ZeigeGrafik()
        {
            AuswChartDaten daten = new AuswChartDaten();
            AuswReihe ein = new AuswReihe { Name = "Einnahmen", Werte = new double[MONATE_GRAFIK] };
            AuswReihe aus = new AuswReihe { Name = "Ausgaben", Werte = new double[MONATE_GRAFIK] };
            // When today is in month M, erster is the first day of month M-5, giving six buckets
            // from M-5 to M.
            DateTime erster = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1 - MONATE_GRAFIK);
            for (int i = 0; i < MONATE_GRAFIK; i++) daten.Beschriftungen.Add(erster.AddMonths(i).ToString("MM/yy"));
            using (RecordSet rs = new RecordSet("SELECT Buchungsdatum, Betrag FROM Umsätze WHERE Buchungsdatum >= @p0", User.Db, MibelixProcs.ConvDate2Hbci(erster)))
            {
                while (!rs.EOF)
                {
                    DateTime d = MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
                    // Month offset from erster across year boundaries. For example, with erster in
                    // October and a booking in January of the next year: 1*12 + 1 - 10 = 3.
                    int i = (d.Year - erster.Year) * 12 + d.Month - erster.Month;
                    double b = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                    // Bookings that fall outside the six buckets (index below 0 or above 5) are
                    // ignored.
                    if (i >= 0 && i < MONATE_GRAFIK)
                    {
                        // Positive amounts add to income. Negative amounts are negated and added
                        // to expenses, so both series stay non-negative; zero adds nothing.
                        if (b >= 0) ein.Werte[i] += b;
                        else aus.Werte[i] -= b;
                    }
                    rs.MoveNext();
                }
            }
            daten.Reihen.Add(ein);
            daten.Reihen.Add(aus);
            Grafik.SetDaten(daten);
            Grafik.Zeichne();
        }

        /// <summary>
        /// Eine der Tabellen der Startseite: Inhalt nach eStartGrid (als Zahl gespeichert).
        /// </summary>
        private void ZeigeTabelle(DataGrid grd, string key, string sGrid, int iMonate)
        {
            string titel, sql;
            object p0 = null;
            const string UMS = "SELECT Buchungsdatum AS Datum, Name, Vwz AS Verwendungszweck, Betrag FROM Umsätze";
            // sGrid holds the enum value as text. A value that matches no case gives the default:
            // the latest 50 transactions.
            switch ((eStartGrid)MibelixProcs.StringToInt(sGrid))
            {
                case eStartGrid.gridNeueUmsätze:
                    // Any non-zero LeseStatus counts as new. Unlike frmUmsNeue, no account-right
                    // filter is applied here.
                    titel = "Neue Umsätze"; sql = UMS + " WHERE LeseStatus <> 0 ORDER BY Buchungsdatum DESC"; break;
                case eStartGrid.gridVorgemerkteUmsätze:
                    titel = "Vorgemerkte Umsätze"; sql = "SELECT Buchungsdatum AS Datum, Name, Vwz AS Verwendungszweck, Betrag FROM OffeneUmsätze ORDER BY Buchungsdatum DESC"; break;
                case eStartGrid.gridAufträge:
                    titel = "Offene Aufträge"; sql = "SELECT Kennung AS Art, Name, Betrag, Vwz AS Verwendungszweck FROM Aufträge WHERE Typ = 0 ORDER BY ID"; break;
                case eStartGrid.gridLastschrift:
                    titel = "Lastschriften"; sql = UMS + " WHERE MandatsRef <> '' ORDER BY Buchungsdatum DESC"; break;
                case eStartGrid.gridUmsätzeNMonate:
                    // Math.Max raises the month count to at least 1 in both the title and the
                    // query, so a setting of 0 or less shows one month.
                    titel = "Umsätze der letzten " + Math.Max(1, iMonate) + " Monate";
                    sql = UMS + " WHERE Buchungsdatum >= @p0 ORDER BY Buchungsdatum DESC";
                    p0 = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(-Math.Max(1, iMonate)));
                    break;
                default:
                    titel = "Umsätze"; sql = UMS + " ORDER BY Buchungsdatum DESC LIMIT 50"; break;
            }
            // The title is set only if the dock layout contains an item with this key.
            MibelixDockItem item = start.Items.FirstOrDefault(el => el.Key == key);
            if (item != null) item.Title = titel;
            // The parameter is passed only when it is set, since only the month case uses @p0.
            using (RecordSet rs = p0 == null ? new RecordSet(sql, User.Db) : new RecordSet(sql, User.Db, p0))
            {
                grd.ItemsSource = rs.DataSource().DefaultView;
            }
        }

        private void ZeigeHinweise()
        {
            List<string> hinweise = new List<string>();
            if (!String.IsNullOrEmpty(User.LetzterAbrufText)) hinweise.Add(User.LetzterAbrufText);
            using (RecordSet rs = new RecordSet("SELECT COUNT(*) AS Anzahl FROM Aufträge WHERE Typ = 0", User.Db))
            {
                // COUNT(*) always returns one row, so the value is read without an EOF check.
                int n = rs.GetLong("Anzahl");
                if (n > 0) hinweise.Add("Es gibt " + n + " offene Aufträge.");
            }
            using (RecordSet rs = new RecordSet("SELECT COUNT(*) AS Anzahl FROM Umsätze WHERE LeseStatus <> 0", User.Db))
            {
                int n = rs.GetLong("Anzahl");
                if (n > 0) hinweise.Add("Es gibt " + n + " neue Umsätze.");
            }
            if (clsUpdate.UpdateExists) hinweise.Add("Es ist ein Update auf Version " + clsUpdate.Version + " verfügbar.");
            // All notes are joined one per line; with none, a fixed text is shown.
            Hinweise.Text = hinweise.Count == 0 ? "Keine neuen Hinweise." : String.Join(Environment.NewLine, hinweise);
        }

        /// <summary>
        /// Klicks und Menüpunkte der Kontenübersicht: Umsätze zeigen, Abrufe (Konto, alle, Gruppe,
        /// die zum Abruf markierten), Zahlung oder Ein-/Auszahlung, Kontoeinstellungen, Export.
        /// </summary>
        private void Konten_GridClicked(string key, int ID)
        {
            // Accounts whose KontoFlags lack the bit with value 32 form the set for the
            // ...markierte keys. The query is deferred, so it is evaluated only when one of those
            // keys runs.
            IEnumerable<KontoDaten> markierte = User.Konten.Items.Where(k => (k.KontoFlags & 32) == 0);
            switch (key)
            {
                case "ums":
                case "umsanzeigen":
                    // Showing transactions needs a positive account ID; any other value is
                    // ignored.
                    if (ID <= 0) return;
                    User.SetzeAktivesKonto(ID);
                    clsPages.Zeige(MibelixOption.mibelixPages.pgUmsaetze);
                    break;
                case "abruf": clsSend.Abruf("ReadKonto", ID); break;
                case "abrufalle": clsSend.Abruf("ReadAll", 0); break;
                case "abrufallemarkierte": clsSend.Abruf(markierte.Select(k => k.KontoID)); break;
                // For the group keys, ID carries the group number, not an account ID.
                case "abrufgruppe": clsSend.Abruf(User.Konten.Items.Where(k => k.Gruppe == ID).Select(k => k.KontoID)); break;
                case "abrufgruppemarkierte": clsSend.Abruf(markierte.Where(k => k.Gruppe == ID).Select(k => k.KontoID)); break;
                case "zahlung":
                case "Einz":
                case "Ausz":
                    User.SetzeAktivesKonto(ID);
                    // zahlung maps to Ueb, Einz to OffEin and Ausz to OffAus. The active account
                    // is set first so the payment page opens on the clicked account.
                    Zahlung_Click(key == "zahlung" ? "Ueb" : key == "Einz" ? "OffEin" : "OffAus");
                    break;
                case "abfrage":
                case "verwalt": clsForms.ShowKontoAbfrage(ID); break;
                case "export": Konten.ExportCSV(); break;
            }
        }

        private void Konten_GridDblClicked(string key, int ID)
        {
            if (ID > 0) clsForms.ShowKontoAbfrage(ID);
        }

        /// <summary>
        /// The page is shown first, then the payment type is set on the instance held by
        /// clsPages.pgZahlung.
        /// </summary>
        private void Zahlung_Click(string key)
        {
            clsPages.Zeige(MibelixOption.mibelixPages.ZAHLUNG);
            clsPages.pgZahlung.Art(key);
        }
    }
}
