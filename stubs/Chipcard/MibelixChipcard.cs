// Plain stand-in for the chip-card reader and its card (a device that can't be had here): it only
// reports whether a card is in the reader, from the setting [CT-StandardReader] KarteGesteckt=1 in
// the all-users INI (SyleNoAll.ini). The stand-in card holds no keys and no certificate.
using System;
using Mibelix.Syleno.Misc;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Chipcard
{
    public class MibelixChipcard
    {
        public MibelixChipcard(MibelixUser user)
        {
        }

        /// <summary>The card's certificate; the stand-in card has none (size 0).</summary>
        public byte[] GetCertificate(ref int size)
        {
            size = 0;
            return new byte[0];
        }

        public string GetCardVersionAsText(int cardType)
        {
            return MibelixCardReader.KarteGesteckt() ? "Chipkarte Typ " + cardType : "Unbekannt";
        }
    }

    public class MibelixCardReader : IDisposable
    {
        public MibelixCardReader()
        {
        }

        public MibelixCardReader(MibelixChipcard chipcard)
        {
        }

        public bool IsCardInserted()
        {
            return KarteGesteckt();
        }

        internal static bool KarteGesteckt()
        {
            return MibelixOption.ReadIni("CT-StandardReader", "KarteGesteckt", true) == "1";
        }

        public void Dispose()
        {
        }
    }
}
