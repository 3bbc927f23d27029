/*
 * Starts the WPF interface by setting MibelixOption.Oberflaeche before the main window is created,
 * then showing that window.
 */
using System.Windows;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MibelixOption.Oberflaeche = true;
            MainWindow oMainWindow = new MainWindow();

            oMainWindow.Show();
        }
    }
}
