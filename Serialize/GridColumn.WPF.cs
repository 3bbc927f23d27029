using System.Windows.Controls;
using System.Xml.Serialization;

namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Die Breitenart der Spalte als WPF-Wert; gespeichert wird nur Unit.
    /// </summary>
    public partial class GridColumn
    {
        [XmlIgnore]
        public DataGridLengthUnitType WidthUnit
        {
            get { return (DataGridLengthUnitType)Unit; }
            set { Unit = (int)value; }
        }
    }
}
