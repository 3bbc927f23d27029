// Plain stand-in bank for tests and runs, not a real bank: its data file (bank.json) with the
// bank's code, its customers, their TAN media, accounts, opening balances and bookings. Every
// change the bank makes (bookings, PIN, TAN generator counter, bank keys) is written back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Bank
{
    public partial class BankDaten
    {
        /// <summary>What the file is, kept in it (JSON has no comments).</summary>
        public string Hinweis { get; set; }
        public string Blz { get; set; }
        public string Bic { get; set; }
        public string Name { get; set; }
        public int BpdVersion { get; set; }
        public List<Kunde> Kunden { get; set; } = new List<Kunde>();

        /// <summary>
        /// The bank's RSA keys (PKCS#1, base64) by key type "V" and "S"; made on the first request
        /// for them (HKISA) and kept.
        /// </summary>
        public Dictionary<string, string> Schluessel { get; set; } = new Dictionary<string, string>();

        private static readonly JsonSerializerOptions Optionen = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        };

        public static BankDaten Laden(string datei)
        {
            return JsonSerializer.Deserialize<BankDaten>(File.ReadAllText(datei), Optionen);
        }

        public void Speichern(string datei)
        {
            File.WriteAllText(datei, JsonSerializer.Serialize(this, Optionen));
        }

        /// <summary>The account with this IBAN at this bank, whoever holds it.</summary>
        public Konto KontoMitIban(string iban)
        {
            return Kunden.SelectMany(k => k.Konten).FirstOrDefault(k => k.Iban == iban);
        }
    }

    public partial class Kunde
    {
        public string Benutzerkennung { get; set; }
        public string KundenId { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }
        public int UpdVersion { get; set; }
        public List<TanMedium> TanMedien { get; set; } = new List<TanMedium>();
        public List<Konto> Konten { get; set; } = new List<Konto>();
    }

    /// <summary>
    /// A TAN medium: class "G" (TAN generator, card number) or "M" (mobile phone); status 1 active,
    /// 2 available. Geheimnis is the generator's secret for the TAN rule, Atc its counter as last
    /// synchronised.
    /// </summary>
    public class TanMedium
    {
        public string Bezeichnung { get; set; }
        public string Klasse { get; set; }
        public string Status { get; set; }
        public string Kartennummer { get; set; }
        public string Kartenfolgenummer { get; set; }
        public string Mobilnummer { get; set; }
        public int Geheimnis { get; set; }
        public int Atc { get; set; }

        /// <summary>
        /// The TAN rule of this stand-in: the generator adds its secret to the start code (or to the
        /// ATC when synchronising) and shows the last six digits.
        /// </summary>
        public string Tan(long startcode)
        {
            return ((startcode + Geheimnis) % 1000000).ToString("D6");
        }
    }

    public partial class Konto
    {
        public string Kontonummer { get; set; }
        public string Iban { get; set; }
        public int Kontoart { get; set; }
        public string Waehrung { get; set; }
        public string Produkt { get; set; }
        public string Inhaber { get; set; }
        public decimal Anfangssaldo { get; set; }
        public DateOnly Anfangsdatum { get; set; }
        public List<Buchung> Buchungen { get; set; } = new List<Buchung>();

        /// <summary>Opening balance plus every booking up to and including the given day.</summary>
        public decimal Saldo(DateOnly bis)
        {
            return Anfangssaldo + Buchungen.Where(b => b.Datum <= bis).Sum(b => b.Betrag);
        }
    }

    /// <summary>
    /// One booking: negative amounts are debits. Name/Iban/Bic name the counterparty, Gvc is the
    /// German business transaction code written into MT940 :86: and camt.
    /// </summary>
    public partial class Buchung
    {
        public DateOnly Datum { get; set; }
        public DateOnly Valuta { get; set; }
        public decimal Betrag { get; set; }
        public string Name { get; set; }
        public string Iban { get; set; }
        public string Bic { get; set; }
        public string Vwz { get; set; }
        public string Text { get; set; }
        public string Gvc { get; set; }
        public string EndToEndId { get; set; }
        public string MandatsRef { get; set; }
        public string GlaeubigerId { get; set; }
    }
}
