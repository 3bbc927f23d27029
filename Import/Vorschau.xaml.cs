using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Vorschau: was gelesen wurde. Write schreibt die Importe ohne Seite Optionen (die
    /// Listen) und die Umsätze aus MT940 in die Konten, die die Datei nennt.
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        public Vorschau()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            chkDelUmsTag.Visibility = Global.gImport == Global.eImport.Umsätze ? Visibility.Visible : Visibility.Collapsed;
            chkDelUmsTag.IsChecked = Global.gbNoDelUmsTag;
            Zeigen();
            return true;
        }

        public override bool Plausi()
        {
            Global.gbNoDelUmsTag = chkDelUmsTag.IsChecked == true;
            // Beim Bearbeiten eines gespeicherten Imports werden nur die Einstellungen gespeichert.
            return Global.gbChangeGespImport || Write();
        }

        private void Zeigen()
        {
            List<clsVorschau> l = new List<clsVorschau>();
            if (Global.gUmsaetze != null)
            {
                foreach (MibelixUmsatz u in Global.gUmsaetze)
                    l.Add(new clsVorschau { Datum = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum), Name = u.Name.GetAll(' '), Betrag = u.Betrag.Wert, Text = u.VWZ.GetAll(' ') });
            }
            if (Global.gAuftraege != null)
            {
                foreach (List<MibelixAuftrag> la in Global.gAuftraege)
                {
                    foreach (MibelixAuftrag a in la)
                        l.Add(new clsVorschau { Datum = MibelixProcs.ConvHbci2DateString(a.AusfDatum), Name = a.Name, Betrag = a.Betrag.Wert, Text = a.GegenKonto.IBAN + " " + a.Verwendungszweck });
                }
            }
            if (Global.gZeilen != null)
            {
                foreach (Dictionary<string, string> z in Global.gZeilen)
                    l.Add(new clsVorschau { Text = string.Join("; ", z.Values) });
            }
            grdVorschau.ItemsSource = l;
            lblAnzahl.Text = l.Count.ToString() + " Einträge wurden gelesen.";
        }

        /// <summary>
        /// Zeigt die Vorschau und schreibt die Listen (Empfänger, Mandate, Kategorien, Offene
        /// Posten, Depot), die Depotumsätze sowie die Umsätze aus MT940 mit dem Konto aus der Datei; fehlt eines
        /// ihrer Konten, fällt diese Option weg (gbOptionRemoved) und die Seite Optionen schreibt
        /// sie in das gewählte Konto. Ein gespeicherter Zahlungsimport mit XMLPassThrough legt
        /// hier seine Sammelaufträge an.
        /// </summary>
        public bool Write()
        {
            Zeigen();
            Global.gbOptionRemoved = false;
            int KontoID = Global.gfrmImport.k.GetKontoID("", "");
            try
            {
                if (Global.gZeilen != null)
                {
                    clsImport.SchreibeListe(Global.gDB, KontoID);
                }
                else if (Global.gImport == Global.eImport.DepotUms)
                {
                    clsImport.SchreibeUmsaetze(Global.gDB, KontoID, false);
                }
                else if (Global.gImport == Global.eImport.Umsätze && Global.gFormat == Global.eFormat.MT940 && Global.gbAutoKonto)
                {
                    if (clsImport.KontenGefunden(Global.gDB, Global.gUmsaetze))
                        clsImport.SchreibeUmsaetze(Global.gDB, KontoID, true);
                    else
                        Global.gbOptionRemoved = true;
                }
                else if (Global.gImport == Global.eImport.Zahlung && Global.gOptions.XMLPassThrough && (Global.IsAutoImport || Global.gfrmImport.s.IsGespImport))
                {
                    // Ein gespeicherter Import mit unveränderter Weitergabe: GespImport.DoImport
                    // schreibt dafür keine Optionen, so legt ihn dieser Schritt an wie die Seite Optionen.
                    Global.gfrmImport.o.Write(false);
                }
            }
            catch (System.Exception ex)
            {
                Global.gsInfo = "Der Import ist fehlgeschlagen:" + System.Environment.NewLine + ex.Message;
                if (Global.IsAutoImport) Log.Add("Import: " + Global.gsInfo);
                else MessageBox.Show(Global.gsInfo, "Import", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
