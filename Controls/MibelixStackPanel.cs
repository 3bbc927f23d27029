/*
 * StackPanel subclass that adds nothing to StackPanel.
 */
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixStackPanel : StackPanel
    {
        public MibelixStackPanel()
            : base()
        {
        }
    }
}
