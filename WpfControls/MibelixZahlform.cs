/*
 * Shows a bank transfer with fixed data in read-only text boxes and copies it to the clipboard as
 * labelled lines. The constructor builds a two-column grid and adds one row per field through
 * Zeile. The five string properties read and write the boxes' Text directly, so CopyToClipboard
 * copies whatever values were set last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.WpfControls
{
    /// <summary>
    /// Ein Überweisungsformular mit vorgegebenen Daten (Empfänger, BIC, IBAN, Verwendungszweck,
    /// Betrag) zum Ansehen und Kopieren.
    /// </summary>
    public class MibelixZahlform : UserControl
    {
        /// <summary>
        /// The boxes are read-only: text can be selected and copied but not typed over, and values
        /// come in only through the properties below.
        /// </summary>
        private readonly TextBox txtName = Feld();
        private readonly TextBox txtKontoNr = Feld();
        private readonly TextBox txtBLZ = Feld();
        private readonly TextBox txtVwz = Feld();
        private readonly TextBox txtBetrag = Feld();

        public MibelixZahlform()
        {
            Grid grd = new Grid();
            // The first column sizes itself to the widest label, and the second column takes the
            // remaining width for the boxes.
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grd.ColumnDefinitions.Add(new ColumnDefinition());
            // The row numbers must match the order of the calls, because each Zeile call appends a
            // row definition; the first call creates row 0.
            Zeile(grd, 0, "Empfänger:", txtName);
            Zeile(grd, 1, "IBAN:", txtKontoNr);
            Zeile(grd, 2, "BIC:", txtBLZ);
            Zeile(grd, 3, "Verwendungszweck:", txtVwz);
            Zeile(grd, 4, "Betrag (EUR):", txtBetrag);
            Content = grd;
        }

        public string EmpfName { get { return txtName.Text; } set { txtName.Text = value; } }
        /// <summary>
        /// EmpfKontoNr fills the box labelled IBAN, and EmpfBLZ fills the box labelled BIC.
        /// </summary>
        public string EmpfKontoNr { get { return txtKontoNr.Text; } set { txtKontoNr.Text = value; } }
        public string EmpfBLZ { get { return txtBLZ.Text; } set { txtBLZ.Text = value; } }
        public string Vwz { get { return txtVwz.Text; } set { txtVwz.Text = value; } }
        public string Betrag { get { return txtBetrag.Text; } set { txtBetrag.Text = value; } }

        public void CopyToClipboard()
        {
            // Tabs in the purpose become spaces; the other values are copied unchanged, each on
            // its own line after its label.
            Clipboard.SetText("Empfänger: " + EmpfName + Environment.NewLine + "IBAN: " + EmpfKontoNr + Environment.NewLine
                + "BIC: " + EmpfBLZ + Environment.NewLine + "Verwendungszweck: " + Vwz.Replace("\t", " ") + Environment.NewLine
                + "Betrag: " + Betrag);
        }

        private static TextBox Feld()
        {
            return new TextBox { IsReadOnly = true, Margin = new Thickness(0, 2, 0, 2), FontFamily = MibelixControlSettings.FONT_FAMILY, FontSize = MibelixControlSettings.FONT_SIZE };
        }

        private static void Zeile(Grid grd, int row, string sText, TextBox txt)
        {
            // Each call adds one row of automatic height. The label stays in column 0, the
            // default, and the box goes into column 1.
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock tb = new TextBlock { Text = sText, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            Grid.SetRow(tb, row);
            Grid.SetRow(txt, row);
            Grid.SetColumn(txt, 1);
            grd.Children.Add(tb);
            grd.Children.Add(txt);
        }
    }
}
