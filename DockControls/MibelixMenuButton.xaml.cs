/*
 * Menu button whose only exposed behavior is forwarding Text to the tbName text block.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixMenuButton.xaml
    /// </summary>
    public partial class MibelixMenuButton : UserControl
    {
        private bool mIsSelected = false;

        public MibelixMenuButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the text block directly; no copy is kept.
        /// </summary>
        public string Text
        {
            get { return tbName.Text ;}
            set { tbName.Text = value ;}
        }

    }
}
