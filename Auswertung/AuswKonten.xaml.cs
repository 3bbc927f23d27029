using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Seite Konten des Assistenten: die Konten der Auswertung und ihre Kostenstelle.
    /// </summary>
    public partial class AuswKonten : MibelixWizardPage
    {
        /// <summary>Konten.Flags: das Konto ist ausgeblendet.</summary>
        private const int KONTO_AUSGEBLENDET = 1;

        private bool mbInaktiv = false;
        private List<clsKonto> mKonten = new List<clsKonto>();

        public AuswKonten()
        {
            InitializeComponent();
            FillKostenstellen();
            SetKonten();
        }

        /// <summary>
        /// Schaltet um, ob auch die ausgeblendeten Konten zur Wahl stehen.
        /// </summary>
        public void ShowInativKonten()
        {
            Uebernehmen();
            mbInaktiv = !mbInaktiv;
            SetKonten();
        }

        /// <summary>
        /// Listet die Konten, deren Umsätze der Benutzer sehen darf, die der Auswahl angehakt
        /// (ohne Auswahl alle); ausgeblendete nur, wenn sie gewählt sind oder zur Wahl stehen.
        /// </summary>
        public void SetKonten()
        {
            mKonten = new List<clsKonto>();
            foreach (KontoDaten kd in Global.gKonten.Items)
            {
                if (!kd.HasRightUms) continue;
                bool bGewaehlt = Global.gAusw.Konten.Exists(x => x.KontoID == kd.KontoID);
                if (!mbInaktiv && !bGewaehlt && (kd.KontoFlags & KONTO_AUSGEBLENDET) != 0) continue;
                clsKonto k = new clsKonto { KontoID = kd.KontoID, Name = kd.ToString() };
                k.isChecked = Global.gAusw.Konten.Count == 0 || bGewaehlt;
                mKonten.Add(k);
            }
            lstKonten.ItemsSource = null;
            lstKonten.ItemsSource = mKonten;
        }

        public override bool OnLoad()
        {
            SetKonten();
            foreach (clsKostenstellen k in cboKostenstelle.Items)
                if (k.ID == Global.gAusw.Kostenstelle) cboKostenstelle.SelectedItem = k;
            return true;
        }

        public override bool Plausi()
        {
            if (!mKonten.Exists(k => k.isChecked))
            {
                MessageBox.Show("Bitte wählen Sie mindestens ein Konto.", "Auswertung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            Uebernehmen();
            clsKostenstellen kst = cboKostenstelle.SelectedItem as clsKostenstellen;
            Global.gAusw.Kostenstelle = kst == null ? 0 : kst.ID;
            return true;
        }

        /// <summary>
        /// Die angehakten Konten werden die der Auswahl; ein einzelnes auch ihr KontoID.
        /// </summary>
        private void Uebernehmen()
        {
            if (mKonten.Count == 0) return;
            Global.gAusw.Konten = mKonten.FindAll(k => k.isChecked);
            Global.gAusw.KontoID = Global.gAusw.Konten.Count == 1 ? Global.gAusw.Konten[0].KontoID : 0;
        }

        /// <summary>
        /// Die Kostenstellen des Benutzers, vorne "(alle)".
        /// </summary>
        private void FillKostenstellen()
        {
            cboKostenstelle.Items.Add(new clsKostenstellen { ID = 0, Name = "(alle)" });
            using (RecordSet rs = new RecordSet("SELECT * FROM Kostenstellen ORDER BY Nr, Name", Global.gDB))
            {
                while (!rs.EOF)
                {
                    cboKostenstelle.Items.Add(new clsKostenstellen
                    {
                        ID = rs.GetLong("ID"),
                        Name = rs.GetValue("Name"),
                        Parent = rs.GetLong("Parent"),
                        Flags = rs.GetLong("Flags"),
                        Einnahme = rs.GetBool("Einnahmen")
                    });
                    rs.MoveNext();
                }
            }
            cboKostenstelle.SelectedIndex = 0;
        }
    }
}
