using System.Windows;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow oMainWindow = new MainWindow();

            oMainWindow.Show();
        }
    }
}
