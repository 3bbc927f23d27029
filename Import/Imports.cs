namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Eine Zeile der Liste der gespeicherten Importe (GespImport).
    /// </summary>
    public class Imports
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public string Format { get; set; } = "";
        public string File { get; set; } = "";
    }
}
