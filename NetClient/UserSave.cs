namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Vier-Augen-Prinzip und Absender-Vermerk für das Senden (015 clsEbics kopiert sie vor jedem
    /// Lauf hierher): Name ist der angemeldete Benutzer.
    /// </summary>
    public static class UserSave
    {
        public static bool Is4AugenPrinzip;
        public static bool SaveSend;
        public static string Name = "";
    }
}
