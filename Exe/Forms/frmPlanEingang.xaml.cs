/*
 * Matches planned incoming payments against received transactions. The caller sets rsPlan and
 * rsUms before the window loads. Window_Loaded copies the transactions once into mUms, and
 * LadePlaene builds the plan list from rsPlan, rereading it after every change. Selecting a plan
 * calls ZeigeUmsaetze to list candidate transactions. Assigning one, or marking the payment as
 * received, goes through Erhalten, which writes into the current rsPlan record, advances or
 * finishes the plan, drops the used transaction from mUms and reloads the plans.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Abgleich geplanter Zahlungseingänge (Bestand) mit den eingegangenen Umsätzen. rsPlan und
    /// rsUms setzt der Aufrufer; Faellig zeigt nur die fälligen Pläne. Ein zugeordneter oder als
    /// erhalten markierter Plan rückt auf seinen nächsten Termin (Turnus in Monaten, bei
    /// Zeiteinheit "W" in Wochen) oder ist erledigt (Status 4).
    /// </summary>
    public partial class frmPlanEingang : Window
    {
        /// <summary>
        /// Status value that marks a plan as finished; LadePlaene skips plans with this status.
        /// </summary>
        private const int STATUS_ERLEDIGT = 4;

        /// <summary>
        /// One grid row, used both for plans and for transactions; only transactions fill Datum and
        /// BuchungsID.
        /// </summary>
        public class Zeile
        {
            public int ID { get; set; }
            public int KontoID { get; set; }
            public string Faellig { get; set; }
            public string Name { get; set; }
            public string Vwz { get; set; }
            public string Betrag { get; set; }
            public string BuchungsID { get; set; }
            public string Datum { get; set; }
        }

        public RecordSet rsUms { get; set; }
        public RecordSet rsPlan { get; set; }
        public bool Faellig { get; set; }

        /// <summary>
        /// Transactions still available for assignment; an assigned one is removed so it cannot be
        /// matched to a second plan.
        /// </summary>
        private readonly List<Zeile> mUms = new List<Zeile>();

        public frmPlanEingang()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbInfo.Text = Faellig ? "Für folgende geplante Zahlungseingänge ist der Termin überschritten. Bitte ordnen Sie den passenden Umsatz zu oder markieren Sie den Eingang als erhalten."
                                  : "Geplante Zahlungseingänge";
            if (rsUms != null)
            {
                // Starts at the first record because the caller may have left the cursor
                // elsewhere.
                rsUms.MoveFirst();
                while (!rsUms.EOF)
                {
                    // Datum keeps the raw booking date so Erhalten can store it unchanged as
                    // Abgleich; Faellig holds only its display form.
                    mUms.Add(new Zeile
                    {
                        ID = rsUms.GetLong("ID"),
                        KontoID = rsUms.GetLong("KontoID"),
                        Datum = rsUms.GetValue("Buchungsdatum"),
                        Faellig = MibelixProcs.ConvHbci2DateString(rsUms.GetValue("Buchungsdatum")),
                        Name = rsUms.GetValue("Name"),
                        Vwz = rsUms.GetValue("Vwz"),
                        Betrag = MibelixProcs.FormatBetrag(rsUms.GetValue("Betrag")),
                        BuchungsID = rsUms.GetValue("BuchungsID")
                    });
                    rsUms.MoveNext();
                }
            }
            LadePlaene();
        }

        private void LadePlaene()
        {
            List<Zeile> l = new List<Zeile>();
            if (rsPlan != null)
            {
                rsPlan.MoveFirst();
                while (!rsPlan.EOF)
                {
                    string sAusf = rsPlan.GetValue("AusfDatum");
                    DateTime dAusf = MibelixProcs.ConvHbci2Date(sAusf);
                    // A plan is open only if it has an execution date and a status other than
                    // finished. With Faellig set it must also be due strictly before today, so a
                    // plan due today is not listed yet.
                    bool bOffen = sAusf != "" && rsPlan.GetLong("Status") != STATUS_ERLEDIGT;
                    if (bOffen && (!Faellig || dAusf < DateTime.Today))
                    {
                        l.Add(new Zeile
                        {
                            ID = rsPlan.GetLong("ID"),
                            KontoID = rsPlan.GetLong("KontoID"),
                            Faellig = MibelixProcs.ConvDate2String(dAusf),
                            Name = rsPlan.GetValue("Name"),
                            Vwz = rsPlan.GetValue("Vwz"),
                            Betrag = MibelixProcs.FormatBetrag(rsPlan.GetValue("Betrag"))
                        });
                    }
                    rsPlan.MoveNext();
                }
            }
            dgPlan.ItemsSource = l;
            // Selecting the first row fires SelectionChanged, which fills the transaction grid.
            // With no plans left, the transaction grid is cleared and both buttons are disabled
            // directly.
            if (l.Count > 0) dgPlan.SelectedIndex = 0;
            else ZeigeUmsaetze(null);
        }

        /// <summary>
        /// Die Eingänge auf dem Konto des Plans (ohne Konto alle), die mit gleichem Betrag zuerst.
        /// </summary>
        private void ZeigeUmsaetze(Zeile plan)
        {
            List<Zeile> l = new List<Zeile>();
            if (plan != null)
            {
                // A plan with KontoID 0 accepts transactions from every account.
                l = mUms.FindAll(u => plan.KontoID == 0 || u.KontoID == plan.KontoID);
                double dPlan = MibelixProcs.BetragWert(plan.Betrag);
                // Sorts by a key of 0 for an amount equal to the plan's and 1 otherwise. For a
                // plan of 100, the transactions 50, 100, 100 become 100, 100, 50. List.Sort is not
                // stable, so the order inside each group can change.
                l.Sort((a, b) => (MibelixProcs.BetragWert(a.Betrag) == dPlan ? 0 : 1).CompareTo(MibelixProcs.BetragWert(b.Betrag) == dPlan ? 0 : 1));
            }
            dgUms.ItemsSource = l;
            // Assigning needs at least one candidate; marking as received only needs a selected
            // plan.
            btnZuordnen.IsEnabled = l.Count > 0;
            btnErhalten.IsEnabled = plan != null;
        }

        private void dgPlan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZeigeUmsaetze(dgPlan.SelectedItem as Zeile);
        }

        private void btnZuordnen_Click(object sender, RoutedEventArgs e)
        {
            Zeile ums = dgUms.SelectedItem as Zeile;
            if (ums == null)
            {
                MibelixOption.MsgBox("Bitte wählen Sie den Umsatz, mit dem die Zahlung eingegangen ist.", Title);
                return;
            }
            Erhalten(ums);
        }

        private void btnErhalten_Click(object sender, RoutedEventArgs e)
        {
            Erhalten(null);
        }

        /// <summary>
        /// Schreibt den Eingang in den Plan: Abgleich (Buchungsdatum) und BuchungsID des Umsatzes,
        /// dann den nächsten Termin.
        /// </summary>
        private void Erhalten(Zeile ums)
        {
            Zeile plan = dgPlan.SelectedItem as Zeile;
            if (plan == null || rsPlan == null) return;
            // The cursor is reset before Find, and EOF afterwards is taken as the plan not being
            // found.
            rsPlan.MoveFirst();
            rsPlan.Find("ID", plan.ID.ToString());
            if (rsPlan.EOF) return;
            // Without a transaction, the plan is matched with today's date and an empty
            // BuchungsID.
            rsPlan.SetValue("Abgleich", ums == null ? MibelixProcs.TodayHbci() : ums.Datum);
            rsPlan.SetValue("BuchungsID", ums == null ? "" : ums.BuchungsID);
            string sNext = NaechsterTermin(rsPlan.GetValue("AusfDatum"), rsPlan.GetLong("Turnus"), rsPlan.GetValue("Zeiteinheit"), rsPlan.GetLong("AusfTag"));
            string sLetzt = rsPlan.GetValue("Letztmals");
            // Dates are eight-digit year-month-day strings, so ordinal comparison orders them like
            // dates. A next date after Letztmals, or no next date at all, finishes the plan
            // instead of advancing it.
            if (sNext == "" || (sLetzt != "" && string.CompareOrdinal(sNext, sLetzt) > 0))
            {
                rsPlan.SetLong("Status", STATUS_ERLEDIGT);
            }
            else
            {
                rsPlan.SetValue("AusfDatum", sNext);
            }
            rsPlan.Update();
            // After the reload, the plan drops out of the list if it is finished or, with Faellig,
            // if its new date is not yet overdue.
            if (ums != null) mUms.Remove(ums);
            LadePlaene();
        }

        /// <summary>
        /// Der Termin nach sAusf (JJJJMMTT): iTurnus Wochen bei Zeiteinheit "W", sonst Monate, im
        /// Monat am Ausführungstag (höchstens am Monatsende); "" ohne Turnus.
        /// </summary>
        private static string NaechsterTermin(string sAusf, int iTurnus, string sEinheit, int iTag)
        {
            DateTime d = MibelixProcs.ConvHbci2Date(sAusf);
            // No interval, or a date that converts to DateTime.MinValue, yields "" and so finishes
            // the plan in Erhalten.
            if (iTurnus <= 0 || d == DateTime.MinValue) return "";
            // Weekly plans move by 7 days per unit and ignore the execution day.
            if (sEinheit == "W") return MibelixProcs.ConvDate2Hbci(d.AddDays(7 * iTurnus));
            d = d.AddMonths(iTurnus);
            // AddMonths alone would keep a day that an earlier short month had cut back; resetting
            // to iTag restores it, capped at the month's length. With iTag 31 and a monthly
            // interval, day 28 of a 28-day month becomes day 28 of the next month, then day 31 if
            // that month has 31 days.
            if (iTag > 0) d = new DateTime(d.Year, d.Month, Math.Min(iTag, DateTime.DaysInMonth(d.Year, d.Month)));
            return MibelixProcs.ConvDate2Hbci(d);
        }
    }
}
