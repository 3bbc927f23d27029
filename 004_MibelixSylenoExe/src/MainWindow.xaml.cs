using System.Windows;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Hauptfenster von MIBELIX-SyleNo: Menüband, Dockleiste links und die Seiten rechts
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
