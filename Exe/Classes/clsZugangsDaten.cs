namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Die Angaben eines Bankzugangs, mit denen das Institut gewählt wird
    /// (clsForms.InstitutWaehlen); Spalten wie in BankDaten.
    /// </summary>
    public class clsZugangsDaten
    {
        public int BankID { get; set; }
        public string Bankleitzahl { get; set; } = "";
        public string BankName { get; set; } = "";
        public string Benutzerkennung { get; set; } = "";
        public string KundenID { get; set; } = "";
    }
}
