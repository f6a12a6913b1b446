/*
 * Decorator that draws each of its four sides with its own brush at one shared thickness, and
 * places its single child inside that border plus a padding. Measure adds twice the thickness and
 * the padding to the child's desired size. Arrange subtracts the same amounts from the final size
 * to position the child. Render strokes the sides along the edges of RenderSize, so the three
 * passes must agree on the same BorderThickness and Padding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIUtils.HelperClasses
{
    public class CustomBorder : Decorator
    {
        /// <summary>
        /// The four brush properties are only flagged AffectsRender: changing one triggers a redraw
        /// but no new layout pass, since brushes do not change any size.
        /// </summary>
        public static readonly DependencyProperty TopBrushProperty =
            DependencyProperty.Register(
                "TopBrush",
                typeof(Brush),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    (Brush)null,
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        public static readonly DependencyProperty LeftBrushProperty =
            DependencyProperty.Register(
                "LeftBrush",
                typeof(Brush),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    (Brush)null,
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        public static readonly DependencyProperty RightBrushProperty =
            DependencyProperty.Register(
                "RightBrush",
                typeof(Brush),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    (Brush)null,
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        public static readonly DependencyProperty BottomBrushProperty =
            DependencyProperty.Register(
                "BottomBrush",
                typeof(Brush),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    (Brush)null,
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        /// <summary>
        /// Measure and arrange both read the padding, so it is flagged AffectsMeasure as well as
        /// AffectsRender; the default is zero on every side.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register(
                "Padding",
                typeof(Thickness),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    new Thickness(),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        /// <summary>
        /// BorderThickness affects measure and render. Changing it at runtime re-lays out and
        /// redraws the border.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register(
                "BorderThickness",
                typeof(double),
                typeof(CustomBorder),
                new FrameworkPropertyMetadata(
                    1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

        public Brush TopBrush
        {
            get { return (Brush)GetValue(TopBrushProperty); }
            set { SetValue(TopBrushProperty, value); }
        }

        public Brush LeftBrush
        {
            get { return (Brush)GetValue(LeftBrushProperty); }
            set { SetValue(LeftBrushProperty, value); }
        }

        public Brush RightBrush
        {
            get { return (Brush)GetValue(RightBrushProperty); }
            set { SetValue(RightBrushProperty, value); }
        }

        public Brush BottomBrush
        {
            get { return (Brush)GetValue(BottomBrushProperty); }
            set { SetValue(BottomBrushProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        #region Overrides

        /// <summary>
        /// Draws directly on this element, beneath its child, using the RenderSize fixed by the
        /// last arrange. The left and right lines run from y = BorderThickness to Height minus
        /// BorderThickness, so they do not overlap the top and bottom strokes that already cover
        /// the corners.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            // A pen strokes centred on its line, so each line sits half the thickness in from the
            // edge to keep the whole stroke inside the element. With BorderThickness 4, the top
            // line runs along y = 2 and covers y 0 to 4.
            double offset = BorderThickness / 2;
            // Top Line
            dc.DrawLine(new Pen(TopBrush, BorderThickness), new Point(0, offset), new Point(RenderSize.Width, offset));
            // Left Line
            dc.DrawLine(new Pen(LeftBrush, BorderThickness), new Point(offset, BorderThickness), new Point(offset, RenderSize.Height - BorderThickness));
            // Right Line
            dc.DrawLine(new Pen(RightBrush, BorderThickness), new Point(RenderSize.Width - offset, BorderThickness), new Point(RenderSize.Width - offset, RenderSize.Height - BorderThickness));
            // Bottom Line
            dc.DrawLine(new Pen(BottomBrush, BorderThickness), new Point(0, RenderSize.Height - offset), new Point(RenderSize.Width, RenderSize.Height - offset));
        }

        /// <summary>
        /// Offers the child the constraint minus twice the border and the padding, then reports the
        /// child's desired size plus those same amounts. Example: BorderThickness 1, Padding 2 on
        /// each side and a constraint of 100×50 give a combined size of 6. The child is offered
        /// 94×44, and a child wanting 60×20 makes this element ask for 66×26.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = Child;
            Size desiredSize = new Size();
            Size doubleBorder = new Size(BorderThickness * 2, BorderThickness * 2);
            Size margin = new Size(Padding.Left + Padding.Right, Padding.Top + Padding.Bottom);

            if (child != null)
            {
                Size combined = new Size(doubleBorder.Width + margin.Width, doubleBorder.Height + margin.Height);
                // Math.Max stops the offered size from going negative when border plus padding
                // exceed the constraint; an infinite constraint stays infinite.
                Size remaining = new Size(Math.Max(0, constraint.Width - combined.Width), Math.Max(0, constraint.Height - combined.Height));

                child.Measure(remaining);

                Size childSize = child.DesiredSize;
                desiredSize.Width = childSize.Width + combined.Width;
                desiredSize.Height = childSize.Height + combined.Height;
            }
            else
            {
                // With no child the element still asks for both borders plus the padding, which is
                // 6×6 with the values in the example above.
                desiredSize = new Size(doubleBorder.Width + margin.Width, doubleBorder.Height + margin.Height);
            }

            return desiredSize;
        }

        /// <summary>
        /// Removes the border from each side and then the padding, clamping each width and height
        /// at zero, and arranges the child in what is left; the element itself always keeps the
        /// full finalSize. Example: finalSize 66×26, BorderThickness 1 and Padding 2 give inner
        /// (1,1,64,24), and the child gets (3,3,60,20).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect bounds = new Rect(finalSize);
            UIElement child = Child;
            // With no child there is nothing to place, but the full size is still returned, so the
            // border is drawn across all of it.
            if (child == null) { return finalSize; }

            Rect inner = new Rect(
                bounds.Left + BorderThickness,
                bounds.Top + BorderThickness,
                Math.Max(0, bounds.Width - BorderThickness - BorderThickness),
                Math.Max(0, bounds.Height - BorderThickness - BorderThickness)
                );

            Rect rFinal = new Rect(
                inner.Left + Padding.Left,
                inner.Top + Padding.Top,
                Math.Max(0, inner.Width - Padding.Left - Padding.Right),
                Math.Max(0, inner.Height - Padding.Top - Padding.Bottom)
                );

            child.Arrange(rFinal);

            return finalSize;
        }

        #endregion

    }
}
