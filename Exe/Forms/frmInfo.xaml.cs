/*
 * Fills the about window with the program name, its version, and the program, all-user and
 * current-user folders.
 */
using System.Reflection;
using System.Windows;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Name und Version des Programms und seine Ordner.
    /// </summary>
    public partial class frmInfo : Window
    {
        public frmInfo()
        {
            InitializeComponent();
            tbName.Text = MibelixOption.PROGRAMMNAME;
            // Shows three version parts, such as 2.4.1; the revision is left out.
            tbVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            tbOrdner.Text = "Programm: " + MibelixOption.Paths.Root + "\nDaten aller Benutzer: " + MibelixOption.Paths.AllUser
                + "\nDaten des Benutzers: " + MibelixOption.Paths.CurUser;
        }
    }
}
