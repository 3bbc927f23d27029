using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Zeigt ein Element als Schicht über einem anderen (in dessen AdornerLayer).
    /// </summary>
    public class PopupAdorner : Adorner
    {
        private readonly UIElement mChild;

        public PopupAdorner(UIElement adornedElement, UIElement child)
            : base(adornedElement)
        {
            mChild = child;
            AddVisualChild(child);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return mChild;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            mChild.Measure(constraint);
            return mChild.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            mChild.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
