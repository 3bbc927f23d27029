/*
 * Fills an order's SEPA mandate fields from a tab-separated string of reference, signature date
 * and sequence type, leaving fields with no matching part unchanged.
 */
using MibelixHbParser9;
using System;

namespace Mibelix.Syleno.Send
{
    internal static class clsSepa
    {
        public static void SEPASetzeMandatsDaten(clsAuftragsDaten Daten, string MandatsDaten)
        {
            string[] key = MandatsDaten.Split('\t');
            Daten.MandatsRef = key[0];
            if (key.Length > 1) Daten.DtOfSgntr = key[1];
            if (key.Length > 2) Daten.SequenceTyp = key[2];
        }
    }
}
