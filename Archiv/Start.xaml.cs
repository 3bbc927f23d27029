using System.Windows;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Erste Seite: neues Archiv, Daten einem Archiv hinzufügen oder ein Archiv öffnen; die Wahl
    /// setzt gModus und baut die folgenden Seiten neu.
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            if (rbLaden == null) return;
            if (rbLaden.IsChecked == true) Global.gModus = Global.eModus.Mod_LoadArchive;
            else if (rbAlt.IsChecked == true) Global.gModus = Global.eModus.Mod_OldArchive;
            else Global.gModus = Global.eModus.Mod_NewArchive;
            if (Global.gfrm != null) Global.gfrm.SetArchive();
        }
    }
}
