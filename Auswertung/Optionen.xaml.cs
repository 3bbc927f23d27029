/*
 * Three wizard pages for setting up an evaluation share their state through Global.gAusw. Variante
 * turns radio-button choices into the selected variant and updates the main form's account list
 * and options. Optionen copies its option controls into gAusw, then opens the transaction
 * recordset where one is needed and runs Berechnung.DoAuswertung. SetAuswDataString flattens the
 * current settings into the semicolon-separated Global.gAuswData record. Spalte accepts every load
 * and check unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Interaction logic for Optionen.xaml
    /// </summary>
    public partial class Optionen : MibelixWizardPage
    {
        public Optionen()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hands callers the page's root grid, the element named grd in the XAML.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Hides the column options panel for the two Umsätze variants and shows it for every other
        /// variant; always returns true.
        /// </summary>
        public override bool OnLoad()
        {
            if (Global.gAusw.Variante == Global.eVariante.KategorieUmsätze || Global.gAusw.Variante == Global.eVariante.EmpfängerUmsätze)
                spSpalten.Visibility = Visibility.Collapsed;
            else
                spSpalten.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Page check: it stores the checkbox values, then decides whether to open transactions and
        /// calculate. The result of DoAuswertung, or false when the recordset cannot be opened,
        /// becomes the page's result.
        /// </summary>
        public override bool Plausi()
        {
            Global.UpdateUmsZusatz();
            // IsChecked is a nullable bool, so .Value throws if a checkbox is ever left in the
            // indeterminate state.
            Global.gAusw.Umbuchung = chkUmbuch.IsChecked.Value;
            Global.gAusw.EinzelKto = chkEinzelKto.IsChecked.Value;
            if (Global.gModus == Global.eModus.ChangeStart)
            {
                // The last argument is true for every variant except Kontostand. If opening fails,
                // Kontostand still calculates and any other variant stops with false.
                if (!Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, Global.gAusw.Variante != Global.eVariante.Kontostand))
                {
                    if (Global.gAusw.Variante == Global.eVariante.Kontostand)
                        return Berechnung.DoAuswertung(false);
                    return false;
                }
                return Berechnung.DoAuswertung(false);
            }
            else
            {
                // Because of the short-circuit, Kontostand never opens a recordset in this mode
                // and goes straight to the calculation.
                if (Global.gAusw.Variante != Global.eVariante.Kontostand && !Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, true))
                    return false;
                // The evaluation name is taken from the text box only outside ChangeStart mode.
                Global.gAusw.Name = txtAuswName.Text;
                return Berechnung.DoAuswertung(false);
            }
        }

        /// <summary>
        /// Loads the three option controls from gAusw, the reverse of the copy made in Plausi.
        /// </summary>
        public void SetOptions()
        {
            chkEinzelKto.IsChecked = Global.gAusw.EinzelKto;
            chkUmbuch.IsChecked = Global.gAusw.Umbuchung;
            txtAuswName.Text = Global.gAusw.Name;
        }

        /// <summary>
        /// Builds the record field by field; the trailing index comments give each field's
        /// position. Flags are written as "1" or "0", except field 3, which is "-1" when rbVon is
        /// checked.
        /// </summary>
        private void SetAuswDataString()
        {
            string strIDs = "";
            Global.gAuswData = (Global.gAusw.Name + ";");                // 0
            Global.gAuswData = Global.gAuswData + ((int)Global.gAusw.Variante).ToString() + ";";     // 1
            Global.gAuswData = Global.gAuswData + (Global.gAusw.Darstellung).ToString() + ";";       // 2
            Global.gAuswData = Global.gAuswData + ((Global.gfrmAusw.z.rbVon.IsChecked.Value) ? "-1;" : "0;"); // 3
            Global.gAuswData = Global.gAuswData + Global.gAusw.Bereich + ";";                       // 4
            Global.gAuswData = Global.gAuswData + Global.gAusw.dVon.ToShortDateString() + ";";      // 5
            Global.gAuswData = Global.gAuswData + Global.gAusw.dBis.ToShortDateString() + ";";      // 6
            Global.gAuswData = Global.gAuswData + Global.gAusw.KontoID.ToString() + ";";            // 7  
            // Each account ID is followed by a colon, so accounts 3 and 7 give the field "3:7:".
            foreach (clsKonto k in Global.gAusw.Konten)                                             // 8
                strIDs = strIDs + k.KontoID.ToString() + ":";
            Global.gAuswData = Global.gAuswData + strIDs + ";";

            Global.gAuswData = Global.gAuswData + (Global.gAusw.Umbuchung ? "1;" : "0;");           // 9
            Global.gAuswData = Global.gAuswData + (Global.gAusw.NullAnzeigen ? "1;" : "0;");        // 10
            Global.gAuswData = Global.gAuswData + (Global.gAusw.EinzelKto ? "1;" : "0;");           // 11
            Global.gAuswData = Global.gAuswData + (Global.gAusw.HauptKatSumme ? "1;" : "0;");       // 12
            Global.gAuswData = Global.gAuswData + (Global.gAusw.Notizen ? "1;" : "0;");             // 13

            strIDs = "";
            string strEmpf = ""; string strOutlines = "";
            // The three lists are joined in step with "~", and AuswahlIDs.Count sets the length. A
            // shorter list gets "" or "0" in the missing slots: IDs [5,9], Empf ["A"] and Outline
            // [1,2] become "5~9", "A~" and "1~2". A null AuswahlIDs leaves fields 14 to 16 empty.
            if (Global.gAusw.AuswahlIDs != null)
            {
                for (int i = 0; i < Global.gAusw.AuswahlIDs.Count; i++)
                {
                    strIDs += (Global.gAusw.AuswahlIDs.Count > i) ? Global.gAusw.AuswahlIDs[i].ToString() + "~" : "0~";
                    strEmpf += (Global.gAusw.AuswahlEmpf.Count > i) ? Global.gAusw.AuswahlEmpf[i].ToString() + "~" : "~";
                    strOutlines += (Global.gAusw.OutlineLevel.Count > i) ? Global.gAusw.OutlineLevel[i].ToString() + "~" : "0~";
                }
                // Removes the separator after the last entry.
                if (strIDs.Length > 0) strIDs = strIDs.Substring(0, strIDs.Length - 1);
                if (strEmpf.Length > 0) strEmpf = strEmpf.Substring(0, strEmpf.Length - 1);
                if (strOutlines.Length > 0) strOutlines = strOutlines.Substring(0, strOutlines.Length - 1);
            }
            Global.gAuswData = Global.gAuswData + strIDs + ";";                                     // 14
            Global.gAuswData = Global.gAuswData + strEmpf + ";";                                    // 15
            Global.gAuswData = Global.gAuswData + strOutlines + ";";                                // 16
            Global.gAuswData = Global.gAuswData + Global.gAusw.Kostenstelle.ToString() + ";";       // 17

            Global.gAuswData = Global.gAuswData + (Global.gAusw.AnzeigeUms ? "1;" : "0;");          // 18
            Global.gAuswData = Global.gAuswData + (Global.gAusw.AktMonth ? "1;" : "0;");            // 19
            Global.gAuswData = Global.gAuswData + (Global.gAusw.NoSaldo ? "1;" : "0;");             // 20
            Global.GetChartLookAndFeel(); 
            // Semicolons inside the graph settings become "~" so they cannot split the record into
            // extra fields.
            Global.gAuswData = Global.gAuswData + Global.gAusw.GraphSettings.Replace(";", "~");     // 21
            // Field 21 was written without a separator, so one goes in before BisString, and the
            // record ends with ";".
            Global.gAuswData = Global.gAuswData + ";" + Global.gAusw.BisString + ";";               // 22
        }
    }
    public partial class Spalte : MibelixWizardPage
    {
        public Grid GetGrid()
        {
            return grd;
        }

        public Spalte()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Spalte checks nothing: loading and the page check both always succeed.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }
        public override bool Plausi()
        {
            return true;
        }
    }

    public partial class Variante : MibelixWizardPage
    {
        /// <summary>
        /// True while the inactive-account switch made for Kontostand is in effect; starts false.
        /// </summary>
        bool bFillKonten = false;

        public Variante()
        {
            this.InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {
            return true;
        }
        /// <summary>
        /// Sets AnzeigeUms to true for the two Umsätze variants and false for the six listed
        /// others. Any other value leaves it unchanged, and the page check always succeeds.
        /// </summary>
        public override bool Plausi()
        {
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.Ein:
                case Global.eVariante.Aus:
                    Global.gAusw.AnzeigeUms = false;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                    Global.gAusw.AnzeigeUms = true;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Each Checked handler passes one fixed variant to SetVariante.
        /// </summary>
        private void rbEin_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Ein);
        }
        private void rbAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Aus);
        }
        private void rbEinAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EinAus);
        }
        private void rbKto_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Kontostand);
        }
        private void rbKat_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieVergleich);
        }
        private void rbKatBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieUmsätze);
        }
        private void rbEmpf_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerVergleich);
        }
        private void rbEmpfBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerUmsätze);
        }

        /// <summary>
        /// Applies a variant to gAusw and the main form: chkNoSaldo is shown only for EinAus, and
        /// Hidden keeps its layout space. In ChangeStart mode the account list is rebuilt, and the
        /// column layout is switched only for KategorieVergleich.
        /// </summary>
        public void SetVariante(Global.eVariante eV)
        {
            // While gbLoad is false, nothing changes, bFillKonten included.
            if (!Global.gbLoad) return;
            if (Global.gAusw != null) Global.gAusw.Variante = eV;
            if (Global.gfrmAusw != null)
            {
                Global.gfrmAusw.SetAuswertung();
                Global.gfrmAusw.vo.chkNoSaldo.Visibility = (eV == Global.eVariante.EinAus) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            // The inactive-account list is switched when Kontostand is chosen and switched once
            // more on the first change away from it. bFillKonten records that the Kontostand
            // switch is in effect, so the second run from SelectVariante does not switch it back.
            if (eV == Global.eVariante.Kontostand)
            {
                if (!bFillKonten) Global.gfrmAusw.k.ShowInativKonten();
                bFillKonten = true;
            }
            else if (bFillKonten)
            {
                Global.gfrmAusw.k.ShowInativKonten();
                bFillKonten = false;
            }

            if (Global.gModus == Global.eModus.ChangeStart)
                Global.gfrmAusw.k.SetKonten();
            Global.gfrmAusw.vo.SetColumns(eV == Global.eVariante.KategorieVergleich);
        }

        /// <summary>
        /// Checking a radio button that was not yet checked fires its Checked handler, which
        /// already calls SetVariante. The explicit call below then runs it a second time, and is
        /// the only call when the button was already checked, since that raises no event.
        /// </summary>
        public void SelectVariante(Global.eVariante eV)
        {
            switch (eV)
            {
                case Global.eVariante.Aus:
                    rbAus.IsChecked = true;
                    break;
                case Global.eVariante.Ein:
                    rbEin.IsChecked = true ;
                    break;
                case Global.eVariante.EinAus:
                    rbEinAus.IsChecked = true;
                    break;
                case Global.eVariante.Kontostand:
                    rbKto.IsChecked = true;
                    break;
                case Global.eVariante.KategorieVergleich:
                    rbKat.IsChecked = true;
                    break;
                case Global.eVariante.KategorieUmsätze:
                    rbKatBuch.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerVergleich:
                    rbEmpf.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerUmsätze:
                    rbEmpfBuch.IsChecked = true;
                    break;
            }
            SetVariante(eV);
        }
    }
}
