using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// Image of the control family (e.g. inside buttons); the picture is set by the caller.
    /// </summary>
    public class MibelixImage : Image
    {
        public MibelixImage()
            : base()
        {
        }
    }
}
