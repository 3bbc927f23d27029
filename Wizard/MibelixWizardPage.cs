using System.ComponentModel;
using System.Windows.Controls;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.Wizard
{
    /// <summary>
    /// Base of every wizard page (XAML root wiz:MibelixWizardPage). The wizard calls OnLoad each
    /// time the page is shown and Plausi before it leaves the page forwards; a page returning
    /// false stays. Inside a page, Button names the wizard's buttons (not the WPF Button).
    /// </summary>
    public class MibelixWizardPage : UserControl
    {
        /// <summary>
        /// The wizard's buttons, for MibelixWizard.EnableButton.
        /// </summary>
        public enum Button { Zurueck, Weiter, Fertig, Schliessen }

        /// <summary>
        /// Raised by Close; a handler may cancel it.
        /// </summary>
        public event CancelEventHandler Closing;

        public MibelixWizardPage()
            : base()
        {
            FontSize = MibelixControlSettings.FONT_SIZE;
            FontFamily = MibelixControlSettings.FONT_FAMILY;
        }

        /// <summary>
        /// The page is about to be shown; false when it could not be filled.
        /// </summary>
        public virtual bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Checks and takes over the page's input before the wizard moves on.
        /// </summary>
        public virtual bool Plausi()
        {
            return true;
        }

        /// <summary>
        /// The page's layout grid (its content).
        /// </summary>
        public Grid GetGrid()
        {
            return Content as Grid;
        }

        /// <summary>
        /// Raises Closing; unless a handler cancels, the page leaves the wizard that shows it.
        /// </summary>
        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            CancelEventHandler handler = Closing;
            if (handler != null) handler(this, e);
            if (e.Cancel) return;
            ContentControl host = Parent as ContentControl;
            if (host != null) host.Content = null;
        }
    }
}
