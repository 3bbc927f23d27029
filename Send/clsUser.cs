/*
 * Holds a bank connection's settings in clsUser. UserSave keeps the logged-in user's identity and
 * the four-eyes switch, which CanSendAuftrag checks against the user who saved an order.
 */
using System.Xml.Serialization;
using Mibelix.Syleno.Db;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Chipcard;

namespace Mibelix.Syleno.Send
{
    public class clsUser
    {
        public string BLZOnline;
        public string BankName;
        public int HBCIVersion;
        public string IPAddress;
        public int BankId;
        public int SecModus;
        public int Port;
        public int Medium;
        public int KeyLen;
        public bool AddMedium;
        public string PathAppData;
        public clsUser()
        {
        }
    }

    static class UserSave
    {
        public static int UserId;
        public static string Name;
        public static bool SaveSend;
        /// <summary>
        /// When false, CanSendAuftrag returns true without reading the record.
        /// </summary>
        public static bool Is4AugenPrinzip;

        /// <summary>
        /// Returns false only when four-eyes is on, the record's Signatur is non-empty, a saving
        /// user is found for it and that user equals Name. E.g. an order saved under the same Name
        /// is blocked, and every other case returns true.
        /// </summary>
        public static bool CanSendAuftrag(RecordSet rs, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {
                string SavedUser, sUserId;
                string sBuchung = rs.GetValue("Signatur");
                Log.Add("Is4Augen: CheckCanSend  SaveSend = " + SaveSend.ToString());
                if (!string.IsNullOrEmpty(sBuchung))
                {
                    Exe.clsUserSave.AuftrGetSavedUser(sBuchung, out SavedUser, out sUserId);
                    if (!string.IsNullOrEmpty(SavedUser))
                    {
                        if (SavedUser == Name)
                        {
                            Log.Add("Is4Augen: CheckCanSend: Buch = Send: " + SavedUser);
                            // ShowMsg controls only the explanatory message; the result is false
                            // either way.
                            if (ShowMsg)
                            {
                                MessageBox.Show("Dieser Auftrag wurde von " + SavedUser + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
