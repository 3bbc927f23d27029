/*
 * Lets the user tick which accounts stay visible. Each account becomes a row whose Sichtbar
 * mirrors bit 1 of its flags. OK writes back only the rows whose bit changed, both to the Konten
 * table and to the KontoDaten objects passed in.
 */
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Wählt die Konten, die die Kontenübersicht zeigt; ein ausgeblendetes Konto hat in
    /// Konten.Flags das Bit 1.
    /// </summary>
    public partial class frmKontoSichtbar : Window
    {
        public const int FLAG_UNSICHTBAR = 1;

        /// <summary>Ein Konto in der Liste.</summary>
        public class KontoZeile
        {
            public KontoDaten Konto { get; set; }
            public string Name { get; set; }
            public bool Sichtbar { get; set; }
        }

        private readonly Connection mDB;
        private readonly List<KontoZeile> mKonten = new List<KontoZeile>();

        public frmKontoSichtbar(List<KontoDaten> konten, Connection db)
        {
            InitializeComponent();
            Owner = Global.Owner;
            mDB = db;
            foreach (KontoDaten k in konten)
                mKonten.Add(new KontoZeile { Konto = k, Name = k.ToString(), Sichtbar = (k.KontoFlags & FLAG_UNSICHTBAR) == 0 });
            lstKonten.ItemsSource = mKonten;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            foreach (KontoZeile z in mKonten)
            {
                // Only bit 1 is cleared or set. Flags 5 with Sichtbar false stay 5 and the row is
                // skipped; with Sichtbar true they become 4.
                int flags = z.Sichtbar ? z.Konto.KontoFlags & ~FLAG_UNSICHTBAR : z.Konto.KontoFlags | FLAG_UNSICHTBAR;
                if (flags == z.Konto.KontoFlags) continue;
                mDB.Execute("UPDATE Konten SET Flags = @p0 WHERE ID = @p1", flags, z.Konto.KontoID);
                // This runs after the database write, so if Execute throws, the object keeps its
                // old flags.
                z.Konto.KontoFlags = flags;
            }
            DialogResult = true;
        }
    }
}
