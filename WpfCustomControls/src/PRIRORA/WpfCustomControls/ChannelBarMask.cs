using System.Windows;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The mask over a channel strip: the strip's frame drawn in the colour of its state (BLACK for
    /// a selected strip, GRAY for an unselected one, OFF in the strip's background colour), with
    /// an outline in the strip switch's colour inside it while the switch is lit.
    /// </summary>
    public class ChannelBarMask : FrameworkElement
    {
        public enum State
        {
            OFF,
            BLACK,
            GRAY
        }

        private const double FrameThickness = 4;
        private const double OutlineThickness = 2;

        private readonly DrawingVisual visual = new DrawingVisual();
        private State barMaskState = State.OFF;
        private Brush backgroundBrush = Brushes.Transparent;
        private bool outlineLit;
        private Brush outlineBrush;

        public ChannelBarMask()
        {
            AddVisualChild(visual);
            IsHitTestVisible = false;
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

        public void SetBackgroundBrush(SolidColorBrush brush)
        {
            backgroundBrush = brush ?? (Brush)Brushes.Transparent;
            Redraw();
        }

        public void SetBarMaskState(State state)
        {
            barMaskState = state;
            Redraw();
        }

        public void SetMaskOutlineState(bool lit, SolidColorBrush colour)
        {
            outlineLit = lit;
            outlineBrush = colour;
            Redraw();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            Redraw();
            return size;
        }

        private void Redraw()
        {
            double width = double.IsNaN(Width) ? ActualWidth : Width;
            double height = double.IsNaN(Height) ? ActualHeight : Height;
            using (DrawingContext context = visual.RenderOpen())
            {
                if (width <= 0 || height <= 0)
                {
                    return;
                }
                Brush frameBrush = barMaskState == State.BLACK ? Brushes.Black
                    : barMaskState == State.GRAY ? Brushes.Gray
                    : backgroundBrush;
                double frame = System.Math.Min(FrameThickness, System.Math.Min(width, height) / 2);
                context.DrawRectangle(null, new Pen(frameBrush, frame),
                    new Rect(frame / 2, frame / 2, width - frame, height - frame));
                if (outlineLit && outlineBrush != null && width > 2 * frame && height > 2 * frame)
                {
                    double inset = frame + OutlineThickness / 2;
                    context.DrawRectangle(null, new Pen(outlineBrush, OutlineThickness),
                        new Rect(inset, inset, System.Math.Max(0, width - 2 * inset), System.Math.Max(0, height - 2 * inset)));
                }
            }
        }
    }
}
