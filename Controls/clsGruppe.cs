namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// One account group (table Gruppen, typ 1): groups are keyed by Nr, Name is shown.
    /// </summary>
    public class clsGruppe
    {
        public int ID { get; set; }
        public int Nr { get; set; }
        public string Name { get; set; }

        public clsGruppe()
        {
            Name = "";
        }
    }
}
