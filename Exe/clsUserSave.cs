/*
 * Packs two user names, a booking user and a sending user, into one signature string of
 * tab-separated "key~value" entries, and reads them back. AuftrSetSavedUser writes the string and
 * AuftrGetSavedUser parses it.
 */
using System;
using System.Windows;

namespace Mibelix.Syleno.Exe
{
    static class clsUserSave
    {
        public static void AuftrGetSavedUser(string sSignatur, out string UserBuch, out string UserSend)
        {
            UserSend = "";
            UserBuch = "";
            if (sSignatur != "")
            {
                // The tab after the last entry leaves an empty final piece, which matches no case
                // and is skipped.
                string[] Signs = sSignatur.Split('\t');
                for(int i = 0; i <= Signs.Length - 1; i++)
                {
                    string[] Sign = Signs[i].Split('~');
                    if (Sign.Length > 0)
                    {
                        switch (Sign[0])
                        {
                            case "UserBuch": UserBuch = Sign[1];break;
                            case "UserSend": UserSend = Sign[1];break;
                        }
                    }
                }
            }
        }

        public static string AuftrSetSavedUser(string UserBuch, string UserSend, bool SaveBuch, bool SaveSend)
        {
            string sSignatur = "";
            if (SaveBuch)
            {
                // Example: "A", "B" with both flags gives "UserBuch~A\tUserSend~B\t". An empty
                // name is left out, so reading it back returns "".
                if (UserBuch != "") sSignatur = "UserBuch~" + UserBuch + "\t";
            }
            if (SaveSend)
            {
                if (UserSend != "") sSignatur = sSignatur + "UserSend~" + UserSend + "\t";
            }
            return sSignatur;
        }

    }
}
