using System.Windows;

namespace Mibelix.Syleno.WpfControls
{
    public static class Global
    {
        /// <summary>
        /// The main window, set by the program's start (Exe Global.Init).
        /// </summary>
        public static Window Owner;
    }
}
