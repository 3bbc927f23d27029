namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Eine Zeile der Vorschau: was der Import schreiben wird.
    /// </summary>
    public class clsVorschau
    {
        public string Datum { get; set; } = "";
        public string Name { get; set; } = "";
        public string Betrag { get; set; } = "";
        public string Text { get; set; } = "";
    }
}
