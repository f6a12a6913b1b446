using System.Windows;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A rectangle laid over a meter bar's image to mask part of it: it is Value device-independent
    /// pixels tall (its alignment decides whether it hangs from the top or stands on the bottom) and
    /// as wide as its place, filled with Fill.
    /// </summary>
    public class OpacityRectangle : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(OpacityRectangle),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(OpacityRectangle),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The masked length; a negative value masks nothing.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var height = System.Math.Max(0.0, Value);
            return new Size(0.0, double.IsInfinity(availableSize.Height) ? height : System.Math.Min(height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return new Size(finalSize.Width, System.Math.Min(finalSize.Height, System.Math.Max(0.0, Value)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Fill, null, new Rect(RenderSize));
        }
    }
}
