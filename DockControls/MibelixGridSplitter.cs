/*
 * Keeps the grid splitter from being dragged within a set distance of its parent's bottom or right
 * edge. MouseDown records the pointer position relative to the parent. While the left button is
 * down, each preview move compares the new position with the last one to find the drag direction.
 * It marks the move handled when it comes too close to the edge, which keeps the move from the
 * splitter's drag handling. It then stores the position for the next move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Syleno.DockControls {
    public class MibelixGridSplitter : GridSplitter {
        public enum SplitterDirectionEnum { Horizontal, Vertical };

        /// <summary>
        /// Selects the axis that is checked: Horizontal tests Y against the parent's ActualHeight,
        /// Vertical tests X against its ActualWidth.
        /// </summary>
        public SplitterDirectionEnum SplitterDirection;
        /// <summary>
        /// Pixels kept free at the bottom or right edge only; the top and left edges are never
        /// checked.
        /// </summary>
        public int MinimumDistanceFromEdge;
        private Point _originPoint;
        public MibelixGridSplitter() {
            this.MouseDown += new MouseButtonEventHandler(MibelixGridSplitter_MouseDown);
            this.PreviewMouseMove += new MouseEventHandler(MibelixGridSplitter_PreviewMouseMove);
        }
        void MibelixGridSplitter_MouseDown(object sender, MouseButtonEventArgs e) {
            // The parent must be a FrameworkElement, since the move handler reads its ActualHeight
            // or ActualWidth.
            FrameworkElement container = this.Parent as FrameworkElement;
            _originPoint = e.GetPosition(container);
        }
        void MibelixGridSplitter_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                FrameworkElement container = this.Parent as FrameworkElement;
                Point currentPoint = e.GetPosition(container);
                if (this.SplitterDirection == SplitterDirectionEnum.Horizontal) {
                    // With ActualHeight 400 and MinimumDistanceFromEdge 30, a downward move is
                    // blocked from Y 370 on, and an upward move is blocked while Y is above 368.
                    if (currentPoint.Y >= _originPoint.Y) {
                        if (currentPoint.Y >= container.ActualHeight - this.MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else {
                        if (currentPoint.Y > container.ActualHeight - (this.MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                else {
                    if (currentPoint.X >= _originPoint.X) {
                        if (currentPoint.X >= container.ActualWidth - this.MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else {
                        if (currentPoint.X > container.ActualWidth - (this.MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                // Updated on every pressed move, so direction is judged step by step rather than
                // from where the drag began.
                _originPoint = currentPoint;
            }
        }
    }
}
