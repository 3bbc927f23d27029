using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// Layout grid of the pages; text inside inherits the shared font from the page.
    /// </summary>
    public class MibelixGrid : Grid
    {
        public MibelixGrid()
            : base()
        {
        }
    }
}
