/*
 * Holds the row model of the account overview: each clsKonto is one account, a subtotal or the
 * grand total, with display text, widths, fonts and visibilities prepared by whoever fills it.
 * Every property writes through Setze, which raises PropertyChanged only on a real change, and
 * Konten collects the rows and reports additions and removals. No property is derived from
 * another, so pairs such as Saldo and SaldoShow, or isGesSumme and Gesamtsumme, are set
 * separately.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Eine Zeile der Kontenübersicht (MibelixKontoGrid): ein Konto, eine Zwischensumme
    /// (isZWSumme) oder die Gesamtsumme (isGesSumme). Die Übersicht füllt die Felder;
    /// Änderungen melden sich über PropertyChanged.
    /// </summary>
    public class clsKonto : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Setze with the name of the property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each property keeps its value in a private field starting as an empty string, zero,
        /// false or the type's default; the default Thickness is zero on all sides and the default
        /// Visibility is Visible.
        /// </summary>
        private int mID;
        public int ID { get { return mID; } set { Setze(ref mID, value); } }
        private int mIndex;
        public int Index { get { return mIndex; } set { Setze(ref mIndex, value); } }
        private int mRow;
        public int Row { get { return mRow; } set { Setze(ref mRow, value); } }
        private int mFlag;
        public int Flag { get { return mFlag; } set { Setze(ref mFlag, value); } }
        private int mGruppe;
        public int Gruppe { get { return mGruppe; } set { Setze(ref mGruppe, value); } }
        private int mGruppeSort;
        public int GruppeSort { get { return mGruppeSort; } set { Setze(ref mGruppeSort, value); } }
        private mibelixKontoTyp mTyp;
        public mibelixKontoTyp Typ { get { return mTyp; } set { Setze(ref mTyp, value); } }
        private string mKontoname = "";
        public string Kontoname { get { return mKontoname; } set { Setze(ref mKontoname, value); } }
        private string mIBAN = "";
        public string IBAN { get { return mIBAN; } set { Setze(ref mIBAN, value); } }
        private string mBIC = "";
        public string BIC { get { return mBIC; } set { Setze(ref mBIC, value); } }
        private string mIcon = "";
        public string Icon { get { return mIcon; } set { Setze(ref mIcon, value); } }
        private string mAktion = "";
        public string Aktion { get { return mAktion; } set { Setze(ref mAktion, value); } }
        private string mAbruf = "";
        public string Abruf { get { return mAbruf; } set { Setze(ref mAbruf, value); } }
        private string mAbrufToolTip = "";
        public string AbrufToolTip { get { return mAbrufToolTip; } set { Setze(ref mAbrufToolTip, value); } }
        private string mAlleGewAbrufToolTip = "";
        public string AlleGewAbrufToolTip { get { return mAlleGewAbrufToolTip; } set { Setze(ref mAlleGewAbrufToolTip, value); } }
        private string mGewKonten = "";
        public string GewKonten { get { return mGewKonten; } set { Setze(ref mGewKonten, value); } }
        private string mGewKontenAbr = "";
        public string GewKontenAbr { get { return mGewKontenAbr; } set { Setze(ref mGewKontenAbr, value); } }
        private string mKontoToolTip = "";
        public string KontoToolTip { get { return mKontoToolTip; } set { Setze(ref mKontoToolTip, value); } }
        private string mSaldoToolTip = "";
        public string SaldoToolTip { get { return mSaldoToolTip; } set { Setze(ref mSaldoToolTip, value); } }
        private string mStand = "";
        public string Stand { get { return mStand; } set { Setze(ref mStand, value); } }
        private string mUhrzeit = "";
        public string Uhrzeit { get { return mUhrzeit; } set { Setze(ref mUhrzeit, value); } }
        private string mWährung = "";
        public string Währung { get { return mWährung; } set { Setze(ref mWährung, value); } }
        private double mSaldo;
        /// <summary>
        /// Assigning the same double again, or -0.0 over 0.0, raises nothing because Double
        /// equality treats them as equal; SaldoShow and IsSaldoNegative do not follow Saldo and are
        /// filled separately.
        /// </summary>
        public double Saldo { get { return mSaldo; } set { Setze(ref mSaldo, value); } }
        private string mSaldoShow = "";
        public string SaldoShow { get { return mSaldoShow; } set { Setze(ref mSaldoShow, value); } }
        private bool mIsSaldoNegative;
        public bool IsSaldoNegative { get { return mIsSaldoNegative; } set { Setze(ref mIsSaldoNegative, value); } }
        private bool mIsOnlineKonto;
        public bool IsOnlineKonto { get { return mIsOnlineKonto; } set { Setze(ref mIsOnlineKonto, value); } }
        private bool mAutoAbruf;
        public bool AutoAbruf { get { return mAutoAbruf; } set { Setze(ref mAutoAbruf, value); } }
        private bool misSumme;
        /// <summary>
        /// isSumme, isZWSumme and isGesSumme are stored independently; no setter clears one when
        /// another is set.
        /// </summary>
        public bool isSumme { get { return misSumme; } set { Setze(ref misSumme, value); } }
        private bool misZWSumme;
        public bool isZWSumme { get { return misZWSumme; } set { Setze(ref misZWSumme, value); } }
        private bool misGesSumme;
        public bool isGesSumme { get { return misGesSumme; } set { Setze(ref misGesSumme, value); } }
        private double mSaldoWidth;
        /// <summary>
        /// Widths are plain numbers for bindings and start at zero until the overview sets them.
        /// </summary>
        public double SaldoWidth { get { return mSaldoWidth; } set { Setze(ref mSaldoWidth, value); } }
        private double mGewKontenWidth;
        public double GewKontenWidth { get { return mGewKontenWidth; } set { Setze(ref mGewKontenWidth, value); } }
        private double mGewKontenAbrWidth;
        public double GewKontenAbrWidth { get { return mGewKontenAbrWidth; } set { Setze(ref mGewKontenAbrWidth, value); } }
        private double mWidthABR;
        public double WidthABR { get { return mWidthABR; } set { Setze(ref mWidthABR, value); } }
        private double mImageAKTWidth;
        public double ImageAKTWidth { get { return mImageAKTWidth; } set { Setze(ref mImageAKTWidth, value); } }
        private Thickness mMarginKTO;
        /// <summary>
        /// Thickness is a struct compared by value, so assigning a new Thickness with the same four
        /// sides raises no event.
        /// </summary>
        public Thickness MarginKTO { get { return mMarginKTO; } set { Setze(ref mMarginKTO, value); } }
        private FontWeight mBold;
        /// <summary>
        /// FontWeight is compared by value as well, so reassigning the same weight raises nothing.
        /// </summary>
        public FontWeight Bold { get { return mBold; } set { Setze(ref mBold, value); } }
        private FontWeight mAktualisierenBold;
        public FontWeight AktualisierenBold { get { return mAktualisierenBold; } set { Setze(ref mAktualisierenBold, value); } }
        private Visibility mShowIcon;
        public Visibility ShowIcon { get { return mShowIcon; } set { Setze(ref mShowIcon, value); } }
        private Visibility mShowCheck;
        public Visibility ShowCheck { get { return mShowCheck; } set { Setze(ref mShowCheck, value); } }
        private Visibility mShowAkt;
        public Visibility ShowAkt { get { return mShowAkt; } set { Setze(ref mShowAkt, value); } }
        private Visibility mShowAbruf;
        public Visibility ShowAbruf { get { return mShowAbruf; } set { Setze(ref mShowAbruf, value); } }
        private Visibility mShowAbrufIcon;
        public Visibility ShowAbrufIcon { get { return mShowAbrufIcon; } set { Setze(ref mShowAbrufIcon, value); } }
        private Visibility mGesamtsumme;
        /// <summary>
        /// A Visibility despite its name, set apart from isGesSumme and not derived from it.
        /// </summary>
        public Visibility Gesamtsumme { get { return mGesamtsumme; } set { Setze(ref mGesamtsumme, value); } }
        private Visibility mIsLastSumme;
        public Visibility IsLastSumme { get { return mIsLastSumme; } set { Setze(ref mIsLastSumme, value); } }

        /// <summary>
        /// Same change check as the transaction row model: CallerMemberName supplies the property
        /// name, e.g. "Kontoname", and the event follows the write.
        /// </summary>
        private void Setze<T>(ref T feld, T wert, [CallerMemberName] string name = null)
        {
            // Value equality for strings and structs; an unchanged value returns before the field
            // is written.
            if (EqualityComparer<T>.Default.Equals(feld, wert)) return;
            feld = wert;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Die Zeilen der Kontenübersicht (Ressource "konten").
    /// </summary>
    public class Konten : ObservableCollection<clsKonto>
    {
    }
}
