/*
 * Builds and shows the bank's technical and business return codes for an EBICS order in a message
 * box, with a warning icon when the order failed.
 */
using System.Windows.Forms;
using Subsembly.EBICS;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>Zeigt die Rückmeldung der Bank zu einem EBICS-Auftrag.</summary>
    public static class clsResult
    {
        public static void EbicsShowResults(EbicsOrder order)
        {
            MessageBox.Show(EbicsResultText(order), "EBICS " + order.OrderType, MessageBoxButtons.OK,
                order.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        /// <summary>Technische und fachliche Rückmeldung, Auftragsnummer.</summary>
        public static string EbicsResultText(EbicsOrder order)
        {
            // The order number line is appended only when OrderID is not empty.
            return "Technische Rückmeldung: " + order.TechnicalReturnCode + System.Environment.NewLine
                + "Fachliche Rückmeldung: " + order.BusinessReturnCode
                + (order.OrderID != "" ? System.Environment.NewLine + "Auftragsnummer: " + order.OrderID : "");
        }
    }
}
