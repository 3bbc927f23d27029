using System;
using System.Windows.Threading;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Backup
{
	/// <summary>
	/// Startet die Datensicherung, sobald die Seite zu sehen ist, und listet ihre Schritte (lv).
	/// </summary>
	public partial class pageFortschritt : MibelixWizardPage
	{
		public pageFortschritt()
		{
			InitializeComponent();
		}

		public override bool OnLoad()
		{
			lv.Items.Clear();
			tbErgebnis.Text = "";
			Global.gfrmBackup.EnableButtons( false );
			Dispatcher.BeginInvoke( DispatcherPriority.Background, new Action( Starten ) );
			return true;
		}

		private void Starten()
		{
			Global.gfrmBackup.DoBackup();
			if ( Global.gResult == 1 )
				tbErgebnis.Text = "Die Datensicherung wurde erstellt.";
			else
				tbErgebnis.Text = "Die Datensicherung wurde nicht (vollständig) erstellt. Die Schritte oben nennen den Grund.";
			Global.gfrmBackup.EnableButtons( true );
		}

		/// <summary>
		/// Hängt sText an die Liste an und zeigt ihn sofort.
		/// </summary>
		public void ShowProgress( string sText )
		{
			lv.Items.Add( sText );
			lv.ScrollIntoView( sText );
			if ( IsVisible )
				Dispatcher.Invoke( DispatcherPriority.Background, new Action( () => { } ) );
		}
	}
}
