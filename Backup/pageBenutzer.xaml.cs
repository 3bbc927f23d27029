using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Die Benutzer der Benutzerliste, deren Daten die Komplettsicherung sichert (grdBenutzer).
	/// </summary>
	public partial class pageBenutzer : MibelixWizardPage
	{
		public pageBenutzer()
		{
			InitializeComponent();
		}

		public override bool OnLoad()
		{
			if ( !Global.gSaveAllUsers && Global.gSaveAllData )
				tbInfo.Text = "Gesichert werden die Einstellungen aller Benutzer und die Daten des angemeldeten Benutzers '" + Global.gUserName + "'.";
			else
				tbInfo.Text = "Gesichert werden die Einstellungen und die Daten dieser Benutzer:";
			return true;
		}
	}
}
