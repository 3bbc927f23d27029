/*
 * Lists the send logs stored as journal records and shows the text of the selected one, which can
 * be copied. Lese reads them newest first; frmSendeBericht also uses it, with bNurLetztes set, to
 * get only the newest.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die Protokolle der Sendevorgänge (Daten mit Typ Journal, geschrieben von
    /// Send.clsDb.WriteLogToDb), das neueste zuerst.
    /// </summary>
    public partial class frmSendeprotokolle : Window
    {
        public class Zeile
        {
            public string Datum { get; set; }
            public string Zeit { get; set; }
            public string Titel { get; set; }
            public string Text { get; set; }
        }

        public frmSendeprotokolle()
        {
            InitializeComponent();
            List<Zeile> l = Lese(User.Db, false);
            dgProt.ItemsSource = l;
            // Selecting the first log fires SelectionChanged, which fills txtProt; with no logs
            // the copy button stays disabled.
            if (l.Count > 0) dgProt.SelectedIndex = 0;
            btnKopieren.IsEnabled = l.Count > 0;
        }

        /// <summary>
        /// Die Protokolle, neuestes zuerst; mit bNurLetztes nur das neueste.
        /// </summary>
        internal static List<Zeile> Lese(Connection db, bool bNurLetztes)
        {
            List<Zeile> l = new List<Zeile>();
            // Records with the same date and time are ordered by descending ID, so the one
            // inserted last counts as newest.
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = @p0 ORDER BY Datum DESC, Zeit DESC, ID DESC", db, (int)DbDataType.Journal))
            {
                // With bNurLetztes the loop stops once one entry has been read, so the list holds
                // at most one; otherwise every journal record is returned.
                while (!rs.EOF && !(bNurLetztes && l.Count > 0))
                {
                    l.Add(new Zeile
                    {
                        Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")),
                        Zeit = MibelixProcs.ConvTime2String(rs.GetValue("Zeit")),
                        Titel = rs.GetValue("Titel"),
                        Text = rs.GetValue("Daten")
                    });
                    rs.MoveNext();
                }
            }
            return l;
        }

        private void dgProt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Zeile z = dgProt.SelectedItem as Zeile;
            txtProt.Text = z == null ? "" : z.Text;
        }

        private void btnKopieren_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtProt.Text);
        }
    }
}
