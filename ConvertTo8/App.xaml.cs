/*
 * Enables the Oberflaeche option, then creates and shows the main window, passing it the single
 * command-line argument, or an empty string when zero or several arguments are given.
 */
using System.Windows;
using Mibelix.Syleno.Option;

namespace ConvertTo8 {
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
            MibelixOption.Oberflaeche = true;
            string Parameter = "";
            if (e.Args.Length == 1) {
                Parameter = e.Args[0];
            }

            MainWindow oMainWindow = new ConvertTo8.MainWindow(Parameter);

            oMainWindow.Show();
        }
    }
}
