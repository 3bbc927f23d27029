using Subsembly.EBICS;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Der Ordner der EBICS-Zugänge (Schlüsseldateien, Kontaktdateien, INI-Briefe): EBICS im
    /// Benutzerordner (AppData).
    /// </summary>
    public class MibelixContactFolder : IEbicsContactFolder
    {
        public string FolderPath
        {
            get { return Global.PathAppData + "EBICS"; }
        }
    }
}
