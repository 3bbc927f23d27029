namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Parameter nach einem Dialog des Kerns (Global.Hb): die BPD und UPD seines letzten Dialogs
    /// werden wie beim FinTS-Kern gespeichert (clsParamsNeu).
    /// </summary>
    static class clsParams
    {
        public static void CheckParamUpdate(int BankID, bool bFirstInit = false)
        {
            if (Global.Hb == null || Global.Hb.Dialog == null) return;
            clsBank bank = Global.BankSend == null ? null : Global.BankSend.ItemByid(BankID);
            if (bank == null)
            {
                bank = new clsBank { BankID = BankID };
                if (!clsDbNeu.HbSetZugangByID(new Hbci.MibelixZugang(), bank, false))
                {
                    Log.Add("CheckParamUpdate: Bank nicht gefunden: " + BankID);
                    return;
                }
            }
            clsParamsNeu.CheckParamUpdate(Global.Hb.Dialog, bank, bFirstInit);
        }
    }
}
