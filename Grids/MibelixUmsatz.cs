/*
 * Holds the row model of the transaction list and the small enums whose numbers match stored
 * column values. Each MibelixUmsatz property writes its backing field through Setze, which raises
 * PropertyChanged only when the value really changes, so bound cells update without redundant
 * events. Umsaetze collects the rows and reports additions and removals, while each row reports
 * its own field changes. MibelixSplitBuchung and MibelixUmsatzDetails are plain holders for a
 * row's detail area; they raise no change events, so a bound view does not see values changed on
 * them after display.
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
    /// Lesestatus eines Umsatzes (Spalte Umsätze.LeseStatus).
    /// </summary>
    public enum LeseStatus
    {
        /// <summary>
        /// The numbers are compared with the values stored in the column, so renumbering these
        /// members would misread existing rows.
        /// </summary>
        Nichts = 0,
        Neu = 1,
        Verändert = 2
    }

    /// <summary>
    /// Art einer Zeile in UmsZusatz (Spalte Typ).
    /// </summary>
    public enum UmsZusatzTyp
    {
        /// <summary>
        /// Only value 1 of the Typ column has a name here; value 2 is declared separately as
        /// MibelixUmsatz.Type.ZusatzExtern.
        /// </summary>
        Aufteilung = 1
    }

    /// <summary>
    /// Bits in Umsätze.EditStatus.
    /// </summary>
    public enum UmsEditStatus
    {
        /// <summary>
        /// A bit value combined with EditStatus by bitwise operations, so other bits of the column
        /// stay independent; for example EditStatus 3 has this bit set, EditStatus 1 does not.
        /// </summary>
        _Split = 2
    }

    /// <summary>
    /// Eine Zeile der Umsatzliste (MibelixUmsGrid_Detail): ein Umsatz aus Umsätze oder, mit
    /// IsZusatz, ein Teil aus UmsZusatz (UmsID ist dann der Umsatz); die Liste füllt die Felder
    /// und bindet die Anzeige an sie. Änderungen melden sich über PropertyChanged.
    /// </summary>
    public class MibelixUmsatz : INotifyPropertyChanged
    {
        /// <summary>Werte von Umsätze.LeseStatus.</summary>
        public enum Status
        {
            /// <summary>
            /// Same number as LeseStatus.Neu; both name the value 1 of the LeseStatus column.
            /// </summary>
            Ungelesen = 1
        }

        /// <summary>Werte von UmsZusatz.Typ.</summary>
        public enum Type
        {
            /// <summary>
            /// Value 2 of the UmsZusatz Typ column, next to UmsZusatzTyp.Aufteilung with value 1.
            /// </summary>
            ZusatzExtern = 2
        }

        /// <summary>
        /// Raised by Setze with the name of the changed property; ShallowCopy clears it on the
        /// copy.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each property below follows one pattern: a private field with its default (empty string
        /// for text, zero, false, or Visible for Visibility) and a setter that goes through Setze.
        /// </summary>
        private int mID;
        public int ID { get { return mID; } set { Setze(ref mID, value); } }
        private int mUmsID;
        public int UmsID { get { return mUmsID; } set { Setze(ref mUmsID, value); } }
        private int mKontoID;
        public int KontoID { get { return mKontoID; } set { Setze(ref mKontoID, value); } }
        private int mUmbID;
        public int UmbID { get { return mUmbID; } set { Setze(ref mUmbID, value); } }
        private int mKategorie;
        public int Kategorie { get { return mKategorie; } set { Setze(ref mKategorie, value); } }
        private int mKostenstelle;
        public int Kostenstelle { get { return mKostenstelle; } set { Setze(ref mKostenstelle, value); } }
        private int mFlags;
        public int Flags { get { return mFlags; } set { Setze(ref mFlags, value); } }
        private int mSteuer;
        public int Steuer { get { return mSteuer; } set { Setze(ref mSteuer, value); } }
        private int mEditStatus;
        public int EditStatus { get { return mEditStatus; } set { Setze(ref mEditStatus, value); } }
        private int mIsRead;
        public int IsRead { get { return mIsRead; } set { Setze(ref mIsRead, value); } }
        private int mAuszugNummer;
        public int AuszugNummer { get { return mAuszugNummer; } set { Setze(ref mAuszugNummer, value); } }
        private int mSeitenNummer;
        public int SeitenNummer { get { return mSeitenNummer; } set { Setze(ref mSeitenNummer, value); } }
        private int mRowNumber;
        public int RowNumber { get { return mRowNumber; } set { Setze(ref mRowNumber, value); } }
        private string mBuchungsID = "";
        public string BuchungsID { get { return mBuchungsID; } set { Setze(ref mBuchungsID, value); } }
        private string mBuchungsdatum = "";
        public string Buchungsdatum { get { return mBuchungsdatum; } set { Setze(ref mBuchungsdatum, value); } }
        private string mWertstellungsdatum = "";
        public string Wertstellungsdatum { get { return mWertstellungsdatum; } set { Setze(ref mWertstellungsdatum, value); } }
        private string mName = "";
        public string Name { get { return mName; } set { Setze(ref mName, value); } }
        private string mFullName = "";
        public string FullName { get { return mFullName; } set { Setze(ref mFullName, value); } }
        private string mVerwendungszweck = "";
        public string Verwendungszweck { get { return mVerwendungszweck; } set { Setze(ref mVerwendungszweck, value); } }
        private string mVWZToolTip = "";
        public string VWZToolTip { get { return mVWZToolTip; } set { Setze(ref mVWZToolTip, value); } }
        private string mVWZToolTipNull = "";
        public string VWZToolTipNull { get { return mVWZToolTipNull; } set { Setze(ref mVWZToolTipNull, value); } }
        private string mNotiz = "";
        public string Notiz { get { return mNotiz; } set { Setze(ref mNotiz, value); } }
        private string mKatName = "";
        public string KatName { get { return mKatName; } set { Setze(ref mKatName, value); } }
        private string mKatFullName = "";
        public string KatFullName { get { return mKatFullName; } set { Setze(ref mKatFullName, value); } }
        private string mBetragAsString = "";
        /// <summary>
        /// Text and number are separate fields: setting Betrag leaves BetragAsString as it is, so
        /// the two must be filled together.
        /// </summary>
        public string BetragAsString { get { return mBetragAsString; } set { Setze(ref mBetragAsString, value); } }
        private double mBetrag;
        /// <summary>
        /// Double equality treats 0.0 and -0.0 as equal, so assigning -0.0 over 0.0 raises no
        /// event.
        /// </summary>
        public double Betrag { get { return mBetrag; } set { Setze(ref mBetrag, value); } }
        private double mSoll;
        public double Soll { get { return mSoll; } set { Setze(ref mSoll, value); } }
        private double mHaben;
        public double Haben { get { return mHaben; } set { Setze(ref mHaben, value); } }
        private double mGebuehr;
        public double Gebuehr { get { return mGebuehr; } set { Setze(ref mGebuehr, value); } }
        private double mSaldo;
        public double Saldo { get { return mSaldo; } set { Setze(ref mSaldo, value); } }
        private double mSaldoVor;
        public double SaldoVor { get { return mSaldoVor; } set { Setze(ref mSaldoVor, value); } }
        private string mSaldoShow = "";
        /// <summary>
        /// Like BetragAsString, stored independently of Saldo and SaldoVor; neither setter updates
        /// it.
        /// </summary>
        public string SaldoShow { get { return mSaldoShow; } set { Setze(ref mSaldoShow, value); } }
        private string mWährung = "";
        public string Währung { get { return mWährung; } set { Setze(ref mWährung, value); } }
        private string mBuchungstext = "";
        public string Buchungstext { get { return mBuchungstext; } set { Setze(ref mBuchungstext, value); } }
        private string mKontonummer = "";
        public string Kontonummer { get { return mKontonummer; } set { Setze(ref mKontonummer, value); } }
        private string mBLZ_Konto = "";
        public string BLZ_Konto { get { return mBLZ_Konto; } set { Setze(ref mBLZ_Konto, value); } }
        private string mPrimanota = "";
        public string Primanota { get { return mPrimanota; } set { Setze(ref mPrimanota, value); } }
        private string mEndToEndID = "";
        public string EndToEndID { get { return mEndToEndID; } set { Setze(ref mEndToEndID, value); } }
        private string mGVCode = "";
        public string GVCode { get { return mGVCode; } set { Setze(ref mGVCode, value); } }
        private string mDatei = "";
        public string Datei { get { return mDatei; } set { Setze(ref mDatei, value); } }
        private string mFlagToolTip = "";
        public string FlagToolTip { get { return mFlagToolTip; } set { Setze(ref mFlagToolTip, value); } }
        private string mKeineDaten = "";
        public string KeineDaten { get { return mKeineDaten; } set { Setze(ref mKeineDaten, value); } }
        private string mBasisUmsText = "";
        public string BasisUmsText { get { return mBasisUmsText; } set { Setze(ref mBasisUmsText, value); } }
        private bool mIsSplit;
        public bool IsSplit { get { return mIsSplit; } set { Setze(ref mIsSplit, value); } }
        private bool mIsZusatz;
        public bool IsZusatz { get { return mIsZusatz; } set { Setze(ref mIsZusatz, value); } }
        private bool mIsAuswertung;
        public bool IsAuswertung { get { return mIsAuswertung; } set { Setze(ref mIsAuswertung, value); } }
        /// <summary>
        /// IsEmpty and IsNotEmpty are two independent fields; no setter keeps them opposite, so
        /// whoever fills the row sets both.
        /// </summary>
        private bool mIsEmpty;
        public bool IsEmpty { get { return mIsEmpty; } set { Setze(ref mIsEmpty, value); } }
        private bool mIsNotEmpty;
        public bool IsNotEmpty { get { return mIsNotEmpty; } set { Setze(ref mIsNotEmpty, value); } }
        private bool mIsMerged;
        public bool IsMerged { get { return mIsMerged; } set { Setze(ref mIsMerged, value); } }
        private bool mIsSelected;
        public bool IsSelected { get { return mIsSelected; } set { Setze(ref mIsSelected, value); } }
        private bool mIsExpanded;
        public bool IsExpanded { get { return mIsExpanded; } set { Setze(ref mIsExpanded, value); } }
        private bool mWasExpanded;
        public bool WasExpanded { get { return mWasExpanded; } set { Setze(ref mWasExpanded, value); } }
        private bool mCanExpand;
        public bool CanExpand { get { return mCanExpand; } set { Setze(ref mCanExpand, value); } }
        private bool mShowDetails;
        public bool ShowDetails { get { return mShowDetails; } set { Setze(ref mShowDetails, value); } }
        private bool mShowDetailsExtended;
        public bool ShowDetailsExtended { get { return mShowDetailsExtended; } set { Setze(ref mShowDetailsExtended, value); } }
        private double mDetailWidth;
        public double DetailWidth { get { return mDetailWidth; } set { Setze(ref mDetailWidth, value); } }
        /// <summary>
        /// Visibility fields start as Visible, the enum's zero value, so these parts show until set
        /// otherwise; none follows its bool, e.g. setting IsSplit to true leaves VisIsSplit
        /// unchanged.
        /// </summary>
        private Visibility mVisIsSplit;
        public Visibility VisIsSplit { get { return mVisIsSplit; } set { Setze(ref mVisIsSplit, value); } }
        private Visibility mVisIsEmpty;
        public Visibility VisIsEmpty { get { return mVisIsEmpty; } set { Setze(ref mVisIsEmpty, value); } }
        private Visibility mVisIsExpanded;
        public Visibility VisIsExpanded { get { return mVisIsExpanded; } set { Setze(ref mVisIsExpanded, value); } }
        private Visibility mVisCanExpand;
        public Visibility VisCanExpand { get { return mVisCanExpand; } set { Setze(ref mVisCanExpand, value); } }
        private Visibility mVisShowDetails;
        public Visibility VisShowDetails { get { return mVisShowDetails; } set { Setze(ref mVisShowDetails, value); } }
        private Visibility mVisShowDetailsExtended;
        public Visibility VisShowDetailsExtended { get { return mVisShowDetailsExtended; } set { Setze(ref mVisShowDetailsExtended, value); } }
        /// <summary>
        /// Starts as null, unlike Details, so readers must allow a row without split parts; Setze
        /// compares lists by reference, so adding items to the same list raises no event, only
        /// assigning a different list does.
        /// </summary>
        private List<MibelixSplitBuchung> mSplitBuchungen;
        public List<MibelixSplitBuchung> SplitBuchungen { get { return mSplitBuchungen; } set { Setze(ref mSplitBuchungen, value); } }
        /// <summary>
        /// Starts as an empty list, so a binding sees null only if null is assigned.
        /// </summary>
        private List<MibelixUmsatzDetails> mDetails = new List<MibelixUmsatzDetails>();
        public List<MibelixUmsatzDetails> Details { get { return mDetails; } set { Setze(ref mDetails, value); } }

        /// <summary>
        /// Eine Kopie mit denselben Werten (Listen geteilt), ohne die Abonnenten des Originals.
        /// </summary>
        public MibelixUmsatz ShallowCopy()
        {
            // MemberwiseClone copies every field, including the backing field of PropertyChanged
            // and the references to SplitBuchungen and Details, so the copy shares those two lists
            // with the original.
            MibelixUmsatz u = (MibelixUmsatz)MemberwiseClone();
            // Without this the original's subscribers would be notified of changes made to the
            // copy, with the copy as sender.
            u.PropertyChanged = null;
            return u;
        }

        /// <summary>
        /// CallerMemberName fills name with the calling property, e.g. "Betrag" when called from
        /// the Betrag setter, so each setter passes only field and value.
        /// </summary>
        private void Setze<T>(ref T feld, T wert, [CallerMemberName] string name = null)
        {
            // EqualityComparer<T>.Default uses value equality for strings, numbers, Visibility and
            // other structs, but reference equality for the lists; an unchanged value returns
            // before the field is written.
            if (EqualityComparer<T>.Default.Equals(feld, wert)) return;
            feld = wert;
            // The event follows the write, so handlers reading the property see the new value;
            // with no subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Die Umsätze, an die die Liste gebunden ist (Ressource "umsaetze").
    /// </summary>
    public class Umsaetze : ObservableCollection<MibelixUmsatz>
    {
    }

    /// <summary>
    /// Ein Teil einer Splitbuchung (UmsZusatz mit Typ Aufteilung); Betrag, Soll und Haben als
    /// Text wie gespeichert.
    /// </summary>
    public class MibelixSplitBuchung
    {
        public int ID { get; set; }
        public int Kategorie { get; set; }
        public int Kostenstelle { get; set; }
        public string KatName { get; set; } = "";
        public string KostenstelleName { get; set; } = "";
        public string Name { get; set; } = "";
        public string VWZ { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string Notiz { get; set; } = "";
        /// <summary>
        /// Betrag, Soll and Haben are kept as text; BetragAsDouble is a separate number not derived
        /// from Betrag, so both must be set.
        /// </summary>
        public string Betrag { get; set; } = "";
        public double BetragAsDouble { get; set; }
        public string Soll { get; set; } = "";
        public string Haben { get; set; } = "";
    }

    /// <summary>
    /// Eine Detailzeile unter einem Umsatz (weitere Zeilen von Name und Verwendungszweck).
    /// </summary>
    public class MibelixUmsatzDetails
    {
        public string KatName { get; set; } = "";
        public string Name { get; set; } = "";
        public string VWZ { get; set; } = "";
        /// <summary>
        /// Defaults to Visible, the enum's zero value, until the list sets it.
        /// </summary>
        public Visibility KtoColumnVis { get; set; }
    }
}
