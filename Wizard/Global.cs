using System.Windows;

namespace Mibelix.Syleno.Wizard
{
    public static class Global
    {
        /// <summary>
        /// The main window, set by the program's start (Exe Global.Init); the windows hosting a
        /// wizard take it as their owner through MibelixWizard.Owner.
        /// </summary>
        public static Window Owner;
    }
}
