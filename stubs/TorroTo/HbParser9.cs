// Stand-in for the old HBCI kernel TorroTo (the maker's native COM engine, not rebuilt): the order
// data objects of its parser library MibelixHbParser9, with the members part 015 uses. The
// kernel's properties with an optional index (Name, Vwz, Betrag.Wert …) are reached both as
// properties and through their get_/set_ accessors, so the accessors stand here as methods.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TorroTo;

namespace MibelixHbParser9
{
    /// <summary>
    /// Lines of a text field (names, purpose). Index 0 and 1 both mean the first line: the kernel
    /// counts from 1 and treats 0 as the first.
    /// </summary>
    public class clsTextListe
    {
        private readonly List<string> mZeilen = new List<string>();

        [IndexerName("Zeile")]
        public string this[int Index]
        {
            get { return get_Item(ref Index); }
            set { set_Item(Index, value); }
        }

        public int Count
        {
            get { return mZeilen.Count; }
        }

        public string get_Item(ref int Index)
        {
            int i = Index <= 1 ? 0 : Index - 1;
            return i < mZeilen.Count ? mZeilen[i] ?? "" : "";
        }

        /// <summary>Die erste Zeile.</summary>
        public string get_Item()
        {
            int i = 1;
            return get_Item(ref i);
        }

        public void set_Item(int Index, string Wert)
        {
            int i = Index <= 1 ? 0 : Index - 1;
            while (mZeilen.Count <= i) mZeilen.Add("");
            mZeilen[i] = Wert ?? "";
        }

        /// <summary>Alle Zeilen ohne leere am Ende, durch Leerzeichen getrennt.</summary>
        public string Alle()
        {
            return string.Join(" ", mZeilen.FindAll(z => z != "")).Trim();
        }
    }

    /// <summary>Ein Betrag mit Währung (und beim Saldo dem Datum).</summary>
    public class clsBetrag
    {
        public string Wert { get; set; } = "";
        public string Währung { get; set; } = "";
        public string Datum { get; set; } = "";

        public string get_Wert(int Index = 0)
        {
            return Wert;
        }

        public void set_Wert(string Wert, int Index = 0)
        {
            this.Wert = Wert ?? "";
        }

        public string get_Währung(int Index = 0)
        {
            return Währung;
        }

        public void set_Währung(string Währung, int Index = 0)
        {
            this.Währung = Währung ?? "";
        }

        public string get_Datum(int Index = 0)
        {
            return Datum;
        }
    }

    /// <summary>Ein Konto in einem Auftrag.</summary>
    public class clsKonto
    {
        public string Nummer { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string UnterKonto { get; set; } = "";
        public string Währung { get; set; } = "";
        public string KontoName { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string Land { get; set; } = "";
    }

    /// <summary>Die Daten eines Auftrags (und eines Bestandseintrags der Bank).</summary>
    public class clsAuftragsDaten
    {
        public string Kennung { get; set; } = "";
        public clsKonto Konto { get; set; } = new clsKonto();
        public clsKonto GegenKonto { get; set; } = new clsKonto();
        public clsBetrag Betrag { get; set; } = new clsBetrag();
        /// <summary>Zeile 1: Kontoinhaber.</summary>
        public clsTextListe Name { get; set; } = new clsTextListe();
        public clsTextListe GegenName { get; set; } = new clsTextListe();
        public clsTextListe Vwz { get; set; } = new clsTextListe();
        /// <summary>Auftragsidentifikation der Bank, bei pain.001.001.09/pain.008.001.08 die fertige SEPA-Nachricht.</summary>
        public string AuftragsId { get; set; } = "";
        public string AusfDatum { get; set; } = "";
        public string AusfTag { get; set; } = "";
        public string ErstmalsAusf { get; set; } = "";
        public string LetztmalsAusf { get; set; } = "";
        public string ZeitEinheit { get; set; } = "";
        public string Turnus { get; set; } = "";
        public int TextSchl { get; set; }
        public string TextSchlStr { get; set; } = "";
        public string PurposeCode { get; set; } = "";
        public string EndToEndId { get; set; } = "";
        public string GläubigerID { get; set; } = "";
        public string MandatsRef { get; set; } = "";
        public string DtOfSgntr { get; set; } = "";
        public string SequenceTyp { get; set; } = "";
        public string RefNr { get; set; } = "";
        public string TAN { get; set; } = "";
        public bool Sammel { get; set; }
        public bool Aenderbar { get; set; }
        public bool Loeschbar { get; set; }
    }

    /// <summary>Ein Umsatz, wie ihn der Parser aus MT940/camt liest.</summary>
    public class clsUmsatzDaten
    {
        public string BuchungsDatum { get; set; } = "";
        public clsBetrag Betrag { get; } = new clsBetrag();
        public clsBetrag SchlussSaldo { get; } = new clsBetrag();
    }

    /// <summary>Eine bei der Bank liegende Zahlungsverkehrsdatei (HKBAZ, HKZDF, HKZDL).</summary>
    public class clsZVDaten
    {
        public clsKonto Konto { get; set; } = new clsKonto();
        public int DateiFormat { get; set; }
        public int AnzahlSaetze { get; set; }
        public string AuftragsID { get; set; } = "";
        public string AusfDatum { get; set; } = "";
        public string AusfDatumNeu { get; set; } = "";
        public clsBetrag Betragssumme { get; set; } = new clsBetrag();
        public string ErstellDatum { get; set; } = "";
        public bool Gutschrift { get; set; }
        public string Einreichername { get; set; } = "";
        public string DateiID { get; set; } = "";
        public string Hashwert { get; set; } = "";
        public string ZusatzInfo { get; set; } = "";
    }
}
