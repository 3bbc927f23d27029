using System.Windows;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.DockControls
{
    public static class Global
    {
        /// <summary>
        /// Die Bilder aus dem Skin-Ordner und das Hauptfenster als Besitzer der Dialoge; beides
        /// setzt der Start des Programms (Exe Global.Init).
        /// </summary>
        public static MibelixImages Images = new MibelixImages();
        public static Window Owner;
    }
}
