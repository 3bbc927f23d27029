/*
 * A dialog that asks for a date range, checks it and returns both dates as strings. The caller
 * should read VonDatum and BisDatum only when Result is true.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Fragt den Zeitraum für das EBICS-Protokoll (HAC) ab; VonDatum und BisDatum im Format
    /// TT.MM.JJJJ, wie sie MibelixNet.Protokoll erwartet.
    /// </summary>
    public partial class frmEbicsProtokoll : Window
    {
        public bool Result { get; private set; }
        public string VonDatum { get; private set; } = "";
        public string BisDatum { get; private set; } = "";

        public frmEbicsProtokoll()
        {
            InitializeComponent();
            // The default range is the last seven days up to today.
            dtVon.SelectedDate = DateTime.Today.AddDays(-7);
            dtBis.SelectedDate = DateTime.Today;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both dates are required. The same day for start and end is allowed, but a start
            // after the end is not.
            if (dtVon.SelectedDate == null || dtBis.SelectedDate == null || dtVon.SelectedDate > dtBis.SelectedDate)
            {
                MibelixOption.MsgBox("Bitte geben Sie einen gültigen Zeitraum ein.", "EBICS-Protokoll");
                return;
            }
            VonDatum = MibelixProcs.ConvDate2String(dtVon.SelectedDate.Value);
            BisDatum = MibelixProcs.ConvDate2String(dtBis.SelectedDate.Value);
            // Closing the dialog any other way leaves Result false and both strings empty.
            Result = true;
            Close();
        }
    }
}
