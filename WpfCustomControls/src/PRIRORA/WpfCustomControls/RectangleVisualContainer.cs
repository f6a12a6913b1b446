using System.Windows;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// An element that shows one drawing visual holding a rectangle: drawing replaces what it
    /// showed, clearing leaves it empty. Used for rows and keys that are redrawn often (the
    /// spectrogram's rows and its legend).
    /// </summary>
    public class RectangleVisualContainer : FrameworkElement
    {
        private readonly DrawingVisual visual = new DrawingVisual();

        public RectangleVisualContainer()
        {
            AddVisualChild(visual);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }
            return visual;
        }

        /// <summary>Draws the rectangle with the brush and pen (either may be null) in place of what was drawn.</summary>
        public void Draw(Rect rect, Brush brush, Pen pen)
        {
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(brush, pen, rect);
            }
        }

        /// <summary>Removes what was drawn.</summary>
        public void Clear()
        {
            using (visual.RenderOpen())
            {
            }
        }
    }
}
