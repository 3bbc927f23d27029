namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Bringt die Anzeige des Hauptfensters auf den Stand der Datenbank.
    /// </summary>
    public static class clsAnzeige
    {
        /// <summary>
        /// Mit bKonten werden die Konten neu gelesen (nach einem Abruf haben sich Salden
        /// geändert); dann bekommen der Titel und die aktuelle Seite den neuen Stand.
        /// </summary>
        public static void AktualisiereAnzeige(bool bKonten)
        {
            if (bKonten) User.FillKonten();
            User.SetMainWinTitle();
            if (Global.CurrentPage != null) Global.CurrentPage.Aktualisiere();
        }
    }
}
