/*
 * Draws a half-transparent black layer over an adorned element and hosts one UIElement on top of
 * it, sized to that element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace soldavik.Models
{
    public class OverlayAdorner : Adorner
    {
        private UIElement _overlayContent;

        public OverlayAdorner(UIElement adornedElement, UIElement overlayContent)
            : base(adornedElement)
        {
            _overlayContent = overlayContent;
            // Registering the content in both the visual and logical trees lets it render, be
            // hit-tested and inherit resources through the adorner.
            AddVisualChild(_overlayContent);
            AddLogicalChild(_overlayContent);
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// There is a single child, so index is ignored and the content is returned for any value.
        /// </summary>
        protected override Visual GetVisualChild(int index) => _overlayContent;

        protected override Size ArrangeOverride(Size finalSize)
        {
            _overlayContent.Arrange(new Rect(new Point(0, 0), AdornedElement.RenderSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // An alpha of 128 out of 255 gives about half opacity. This fill is drawn beneath the
            // child, so the content sits above the shade.
            drawingContext.DrawRectangle(
                new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)),
                null,
                new Rect(RenderSize)
            );
        }
    }
}
