using System;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Der Assistent einer Auswertung (Variante, Konten, Zeitraum, Auswahl, Darstellung,
    /// Optionen), der sie am Ende rechnet; ohne Assistent lädt, speichert und legt er
    /// Auswertungen für die Seite Auswertungen ab. Result sagt, ob es gelang.
    /// </summary>
    public partial class MibelixAuswertung : Window
    {
        private bool mResult = false;
        private AuswData mAusw = null;
        /// <summary>Die offene Auswertung, die geändert wird; sie übernimmt erst mit Fertig stellen.</summary>
        private AuswData mOriginal = null;
        private AuswTabelle mDaten = null;
        private MibelixChart mChart = null;

        public Variante v;
        public AuswKonten k;
        public Zeitraum z;
        public Auswahl a;
        public Vorgaben vo;
        public Optionen o;

        #region Konstruktoren
        /// <summary>
        /// Eine neue Auswertung über die Konten konten.
        /// </summary>
        public MibelixAuswertung(Connection db, MibelixKonten konten)
        {
            Starte(db, konten, new AuswData(), Global.eModus.Neu);
        }

        /// <summary>
        /// Lädt die gespeicherte Auswertung ID und rechnet sie, ohne Assistent; Result ist falsch,
        /// wenn sie nichts zu zeigen hat.
        /// </summary>
        public MibelixAuswertung(Connection db, int ID)
        {
            InitializeComponent();
            Vorbereiten(db, null);
            mAusw = AuswData.Laden(db, ID);
            if (mAusw == null) return;
            Global.gAusw = mAusw;
            mResult = Global.Auswerten();
            mDaten = Global.gErgebnis;
        }

        /// <summary>
        /// Ändert die gespeicherte Auswertung ID (sAusw: ihre Daten) im Assistenten; eine
        /// Startauswertung behält ihren Namen.
        /// </summary>
        public MibelixAuswertung(Connection db, string sAusw, int ID)
        {
            AuswData aData = AuswData.FromDatenString(sAusw);
            aData.ID = ID;
            Starte(db, null, aData, IsStartAuswertung(db, ID) ? Global.eModus.ChangeStart : Global.eModus.Aendern);
        }

        /// <summary>
        /// Ändert die offene Auswertung aData im Assistenten.
        /// </summary>
        public MibelixAuswertung(AuswData aData, Connection db)
        {
            mOriginal = aData;
            Starte(db, null, aData.Kopie(), Global.eModus.Aendern);
        }

        /// <summary>
        /// Speichert aData unter sName, mit bStart als Startauswertung.
        /// </summary>
        public MibelixAuswertung(AuswData aData, bool bStart, string sName)
        {
            InitializeComponent();
            mAusw = aData;
            try
            {
                aData.Speichern(Global.gDB, (int)(bStart ? EDatenTyp.StartAuswertungLocal : EDatenTyp.AuswertungLocal), sName);
                mResult = aData.ID > 0;
            }
            catch (Exception ex)
            {
                Log.Error("MibelixAuswertung.Speichern", ex.Message);
                MessageBox.Show("Die Auswertung konnte nicht gespeichert werden:\r\n" + ex.Message, "Auswertung speichern", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Legt die offene Auswertung aData für die nächste Sitzung ab.
        /// </summary>
        public MibelixAuswertung(AuswData aData)
        {
            InitializeComponent();
            mAusw = aData;
            aData.SpeichernSitzung(Global.gDB);
            mResult = true;
        }
        #endregion

        #region Eigenschaften
        public bool Result
        {
            get { return mResult; }
        }

        public AuswData AuswertungData
        {
            get { return mAusw; }
        }

        /// <summary>
        /// Die gespeicherte Auswertung (ihre ID nach dem Speichern).
        /// </summary>
        public AuswData Auswertung
        {
            get { return mAusw; }
        }

        /// <summary>
        /// Das Ergebnis der Berechnung.
        /// </summary>
        public AuswTabelle Data
        {
            get { return mDaten; }
        }

        public AuswChartDaten GetChartData
        {
            get { return mDaten == null ? new AuswChartDaten() : mDaten.ChartDaten(mAusw.NurSumme); }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Die Grafik des Ergebnisses, im Aussehen der Auswertung.
        /// </summary>
        public MibelixChart GetChart()
        {
            if (mChart == null)
            {
                mChart = new MibelixChart();
                mChart.SetLookAndFeel(mAusw.GraphSettings);
                mChart.SetDaten(GetChartData);
            }
            return mChart;
        }

        /// <summary>
        /// Stellt die Seiten nach der Variante zusammen: die Auswahl gibt es für Kategorien und
        /// Empfänger.
        /// </summary>
        public void SetAuswertung()
        {
            Global.eVariante eV = Global.gAusw.Variante;
            wiz.RemoveAllButFirstPage();
            wiz.AddPage("Konten", k, "");
            wiz.AddPage("Zeitraum", z, "");
            if (eV == Global.eVariante.KategorieVergleich || eV == Global.eVariante.KategorieUmsätze)
                wiz.AddPage("Kategorien", a, "");
            else if (eV == Global.eVariante.EmpfängerVergleich || eV == Global.eVariante.EmpfängerUmsätze)
                wiz.AddPage("Empfänger", a, "");
            wiz.AddPage("Darstellung", vo, "");
            wiz.AddPage("Optionen", o, "Auswerten");
        }

        /// <summary>
        /// Schließt den Assistenten und seine Seiten.
        /// </summary>
        public void DoClose()
        {
            wiz.CloseAllPages();
            if (IsLoaded) Close();
        }
        #endregion

        #region Funktionen
        private void Starte(Connection db, MibelixKonten konten, AuswData aData, Global.eModus eModus)
        {
            InitializeComponent();
            if (wiz.Owner != null && wiz.Owner.IsVisible) Owner = wiz.Owner;
            Vorbereiten(db, konten);
            mAusw = aData;
            Global.gAusw = aData;
            Global.gModus = eModus;
            Global.gfrmAusw = this;
            Global.gbLoad = false;

            v = new Variante();
            k = new AuswKonten();
            z = new Zeitraum();
            a = new Auswahl();
            vo = new Vorgaben();
            o = new Optionen();
            o.SetOptions();
            wiz.AddPage("Variante", v, "");
            wiz.BtnFinishClicked += wiz_BtnFinishClicked;
            wiz.BtnCloseClicked += wiz_BtnCloseClicked;
            Closed += MibelixAuswertung_Closed;

            Global.gbLoad = true;
            v.SelectVariante(aData.Variante);
        }

        private static void Vorbereiten(Connection db, MibelixKonten konten)
        {
            Global.gDB = db;
            Global.gKonten = konten ?? new MibelixKonten(db);
            Global.gKategorien = new MibelixKategorien(db);
        }

        private static bool IsStartAuswertung(Connection db, int ID)
        {
            using (RecordSet rs = new RecordSet("SELECT Typ FROM Daten WHERE ID = @p0", db, ID))
            {
                return !rs.EOF && rs.GetLong("Typ") == (int)EDatenTyp.StartAuswertungLocal;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Optionen.Plausi hat gerechnet; eine geänderte offene Auswertung übernimmt die Auswahl.
        /// </summary>
        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            mDaten = Global.gErgebnis;
            if (mOriginal != null)
            {
                mOriginal.Uebernehme(Global.gAusw);
                mAusw = mOriginal;
            }
            mResult = true;
            DialogResult = true;
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        private void MibelixAuswertung_Closed(object sender, EventArgs e)
        {
            Global.gbLoad = false;
            if (Global.gfrmAusw == this) Global.gfrmAusw = null;
        }
        #endregion
    }
}
