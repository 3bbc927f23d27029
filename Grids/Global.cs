using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Gemeinsame Werte der Tabellen: der Eigentümer der Dialoge und die Bildschirmauflösung
    /// (setzt das Hauptprogramm), Kategorien, Farben und Summen der Umsatzliste, der Modus der
    /// zuletzt eingerichteten Tabelle und die Texte der Tabellen.
    /// </summary>
    public static class Global
    {
        public const string BETRAG_NO_SHOW = "***";
        /// <summary>Text, den frmSuche beim Schließen an die Suchfunktion gibt.</summary>
        public const string EXIT_SUCHE = "<<EXIT_SUCHE>>";
        public const string KEINE_DATEN_UMS = "Im gewählten Zeitraum sind keine Umsätze vorhanden.";
        public const string KEINE_DATEN_UMS_KONTO = "Für dieses Konto werden keine Umsätze geführt.";
        public const string UMS_HIDE_TEXT = "Umsätze, die älter als 90 Tage sind, zeigt die Basis-Version nicht an.";

        public static Window Owner;
        /// <summary>Bildpunkte je geräteunabhängiger Einheit (1 bei 96 dpi).</summary>
        public static double dpi = 1;

        /// <summary>Die Bankparameterdaten des zuletzt geladenen Kontos (UPD/BPD der Bank).</summary>
        public static MibelixBPD BPD = new MibelixBPD();

        public static MibelixKategorien gKat;
        /// <summary>Die Konten der zuletzt gefüllten Tabelle (für die Namen in Konto-Spalten).</summary>
        public static List<KontoDaten> Konten = new List<KontoDaten>();
        public static List<MibelixKostenstelle> gKostenstelle = new List<MibelixKostenstelle>();
        public static MibelixGridBase.eModus gModus;
        public static bool gPlanung;
        public static int gLfdNummer;
        public static ObservableCollection<CBColumnItems> CBItems = new ObservableCollection<CBColumnItems>();

        public static double gEinnahmen;
        public static double gAusgaben;
        public static double gEndSaldo;
        public static bool gSumme;
        public static GridTable UmsGT;
        public static double dUmsGridWidth;
        public static bool mbPayPalKonto;
        public static bool mbPayPalShort;
        /// <summary>Hintergrund ungelesener Umsätze.</summary>
        public static Brush scbUmsRead;

        public static Uri uriPlus = new Uri("pack://application:,,,/MibelixSyleno;component/Grids/Images/plus.png");
        public static Uri uriMinus = new Uri("pack://application:,,,/MibelixSyleno;component/Grids/Images/minus.png");

        private static GridCustom mGrdCustom;
        /// <summary>Schrift und Farben der Tabellen aus den Einstellungen des Benutzers.</summary>
        public static GridCustom grdCustom
        {
            get
            {
                if (mGrdCustom == null) mGrdCustom = new GridCustom();
                return mGrdCustom;
            }
            set { mGrdCustom = value; }
        }

        private static clsFarben mFarben;
        /// <summary>Die Markierungsfarben; ohne eigene die von MibelixOption.</summary>
        public static clsFarben gFarben
        {
            get { return mFarben ?? MibelixOption.Farben; }
            set { mFarben = value; }
        }
    }

    /// <summary>
    /// Schriftgröße und Zeilenfarben der Tabellen. Die Farben kommen aus dem Farb-Layout des
    /// Benutzers (markierte Zeile) bzw. sind fest (ungelesene Umsätze).
    /// </summary>
    public class GridCustom
    {
        private double mVWZWidth = 0;

        public double FontSize
        {
            get { return MibelixOption.Setting.GridFontSize > 0 ? MibelixOption.Setting.GridFontSize : 12; }
        }

        public bool ShowToolTip
        {
            get { return MibelixOption.Flag.UmsTooltip; }
            set { MibelixOption.Flag.UmsTooltip = value; }
        }

        /// <summary>Breite der Spalte Verwendungszweck nach der letzten Größenänderung.</summary>
        public double VWZWidth
        {
            get { return mVWZWidth; }
            set { mVWZWidth = value; }
        }

        public Brush ZeileMarkiert
        {
            get { return MibelixOption.Serializer.Colors.Farben.GetColor(SyleNoColors.eColors.Highlight); }
        }

        /// <summary>Ob ungelesene Umsätze farbig hinterlegt werden.</summary>
        public bool UmsReadColor
        {
            get { return MibelixOption.Flag.UmsReadColor; }
        }

        public Brush ZeileUngelesen
        {
            get { return new SolidColorBrush(Color.FromRgb(0xFF, 0xF4, 0xC8)); }
        }
    }
}
