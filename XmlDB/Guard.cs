namespace Mibelix.Syleno.XmlDB
{
    /// <summary>
    /// Wo zuletzt auf die Benutzerliste ohne Pfad zugegriffen wurde ("" bisher nie); die
    /// Benutzerliste nimmt diesen Text, wenn die Einstellungen keinen Pfad nennen.
    /// </summary>
    public static class Guard
    {
        public static string ERROR_ON_ACCESS = "";
    }
}
