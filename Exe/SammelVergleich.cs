using System;

namespace Mibelix.Syleno.Exe
{
  /// <summary>
  /// One entry of a batch run, used to spot duplicate payments by comparing entries pairwise with
  /// Compare.
  /// </summary>
  public class SammelVergleich
  {
    /// <summary>
    /// Standardkonstruktor
    /// </summary>
    public SammelVergleich() { }

    /// <summary>
    /// Konstruktor SammelVergleich
    /// </summary>
    /// <param name="iID">Satz-ID der zugehörigen TABBUCHUNG</param>
    /// <param name="sIBAN">IBAN des Zahlungsempfängers</param>
    /// <param name="sBIC">BIC des Zahlungsempfängers</param>
    /// <param name="sBetrag">Als String übergebener Betrag</param>
    /// <param name="sVWZ">Verwendungszweck</param>
    /// <param name="sName">Name des Zahlungsempfängers</param>
    /// <param name="sMandat">Mandatsreferenz</param>
    /// <param name="iLfdNr">Kontointerne laufende Nummer</param>
    /// <param name="sNext">Datum der nächsten Fälligkeit</param>
    /// <param name="sLast">Datum der letzten Fälligkeit</param>
    /// <param name="iTurnus">Turnus der Fälligkeit</param>
    public SammelVergleich(int iID, string sIBAN, string sBIC, string sBetrag, string sVWZ, string sName, string sMandat = "", int iLfdNr = 0, string sNext = "", string sLast = "", int iTurnus = 0)
    {
      ID = iID;
      IBAN = sIBAN;
      BIC = sBIC;
      // The amount arrives as text and is converted once here; Compare then relies only on this
      // converted value, never on the original string.
      Betrag = Procs.MibelixProcs.BetragWert(sBetrag);
      VWZ = sVWZ;
      Mandat = sMandat;
      Name = sName;
      LfdNr = iLfdNr;
      // Due dates stay as the strings passed in, unparsed; the defaults leave them empty and
      // Turnus and LfdNr at zero.
      Naechste = sNext;
      Letzte = sLast;
      Turnus = iTurnus;
    }
    /// <summary>
    /// Vergleich des Objekts mit einem anderen Objekt anhand IBAN, BIC, Betrag und VWZ
    /// </summary>
    /// <param name="sv">Zu vergleichendes Objekt</param>
    /// <returns>Vergleich gelungen: true, ansonsten false</returns>
    public bool Compare(SammelVergleich sv)
    {
      // Equality here ignores ID, Name, Mandat, LfdNr and the due dates, so two entries for
      // different records count as equal when account codes, amount and reference text match.
      // Betrag is a double compared with ==, so amounts match only when BetragWert yields the
      // exact same value. String comparison is ordinal and case-sensitive, and null equals only
      // null. sv must not be null.
      if (sv.IBAN == IBAN && sv.BIC == BIC && sv.Betrag == Betrag && sv.VWZ == VWZ)
        return true;
      else
        return false;
    }
    /// <summary>
    /// Satz-ID des betreffenden Datensatzes in der TABBUCHUNG
    /// </summary>
    public int ID { get; set; }
    /// <summary>
    /// IBAN-Zahlungsadresse des Zahlungsempfängers
    /// </summary>
    public string IBAN { get; set; }
    /// <summary>
    /// BIC-Zahlungsadresse des Zahlungsempfängers
    /// </summary>
    public string BIC { get; set; }
    /// <summary>
    /// Betrag der Buchung
    /// </summary>
    public double Betrag { get; set; }
    /// <summary>
    /// Verwendungszweck der Buchung
    /// </summary>
    public string VWZ { get; set; }
    /// <summary>
    /// Mandatsreferenz bei SEPA-Lastschriften
    /// </summary>
    public string Mandat { get; set; }
    /// <summary>
    /// Name des Zahlungsempfängers
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Kontointerne, laufende Nummer bei SEPA-Lastschriften
    /// </summary>
    public int LfdNr { get; set; }
    /// <summary>
    /// Datum der nächsten Fälligkeit bei SEPA-Lastschriften
    /// </summary>
    public string Naechste { get; set; }
    /// <summary>
    /// Datum der letzten Fälligkeit bei SEPA-Lastschriften
    /// </summary>
    public string Letzte { get; set; }
    /// <summary>
    /// Zahlungsturnus bei SEPA-Lastschriften
    /// </summary>
    public int Turnus { get; set; }
  }
}
