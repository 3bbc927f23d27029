/*
 * Lists EBICS administration actions with explicit numeric values 0 to 7.
 */
namespace Mibelix.Syleno.Send
{
    public enum EbicsAdm
    {
        BankKeys = 0,
        ChangePIN = 1,
        Einrichtung = 2,
        GetKeyAndSync = 3,
        Protokoll = 4,
        Sync = 5,
        PrintIni = 6,
        UpgradeKeys = 7
    }
}
