/*
 * Shows a metered value as text in a WPF meter and colours that text by where the value falls
 * against an optional target range. Its dependency properties drive the display: a new Offset is
 * copied into the MeteredValue and the display is redrawn, a new TargetRange redraws it, and any
 * change to the three input brushes picks CurrentValueTextBrush again. UpdateDisplay ranks the
 * value as under, within or over the range, and the brush is recomputed only when that rank
 * changes. LabelTextPosition moves the value and label text blocks between grid cells.
 */
using PRIRORA.MeterSlotsLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class TextMeter : TextMeterView
    {
        public static readonly DependencyProperty MeterBorderThicknessProperty =
                DependencyProperty.Register(nameof(MeterBorderThickness), typeof(Thickness), typeof(TextMeter), new PropertyMetadata(new Thickness(1)));

        /// <summary>
        /// WPF runs the change callback only when the value actually changes, so the default Bottom
        /// never calls UpdateLabelPosition.
        /// </summary>
        public static readonly DependencyProperty LabelTextPositionProperty =
                DependencyProperty.Register(nameof(LabelTextPosition), typeof(LabelPosition), typeof(TextMeter), new PropertyMetadata(LabelPosition.Bottom, (d, e) => { ((TextMeter)d).UpdateLabelPosition(); }));

        public static readonly DependencyProperty OffsetProperty =
                DependencyProperty.Register(nameof(Offset), typeof(double), typeof(TextMeter), new PropertyMetadata(0d, (o, e) =>
                {
                    TextMeter meter = (TextMeter)o;
                    // The offset goes into MeteredValue before UpdateDisplay, so the redraw reads
                    // a MeteredValue that already holds the new offset.
                    meter.MeteredValue.Offset = meter.Offset;

                    meter.UpdateDisplay();
                }));

        /// <summary>
        /// The default is null, so no range check is made and the text keeps the default brush
        /// until a range is set.
        /// </summary>
        public static readonly DependencyProperty TargetRangeProperty =
                DependencyProperty.Register(nameof(TargetRange), typeof(double[]), typeof(TextMeter), new PropertyMetadata(null, (o, e) =>
                {
                    ((TextMeter)o).UpdateDisplay();
                }));

        /// <summary>
        /// The over, under and default brushes all share one callback, which recomputes
        /// CurrentValueTextBrush for the current rank.
        /// </summary>
        public static readonly DependencyProperty OverTargetBrushProperty =
                DependencyProperty.Register(nameof(OverTargetBrush), typeof(SolidColorBrush), typeof(TextMeter), new PropertyMetadata(null, (o, e) =>
                {
                    ((TextMeter)o).UpdateValueTextBrush();
                }));

        public static readonly DependencyProperty UnderTargetBrushProperty =
                DependencyProperty.Register(nameof(UnderTargetBrush), typeof(SolidColorBrush), typeof(TextMeter), new PropertyMetadata(null, (o, e) =>
                {
                    ((TextMeter)o).UpdateValueTextBrush();
                }));
        /// <summary>
        /// The default is Transparent, so the value text draws transparent unless this brush or an
        /// over or under brush is set.
        /// </summary>
        public static readonly DependencyProperty DefaultValueTextBrushProperty =
                DependencyProperty.Register(nameof(DefaultValueTextBrush), typeof(SolidColorBrush), typeof(TextMeter), new PropertyMetadata(Brushes.Transparent, (o, e) =>
                {
                    ((TextMeter)o).UpdateValueTextBrush();
                }));
        /// <summary>
        /// This is the output brush, written only by UpdateValueTextBrush; it has no callback of
        /// its own.
        /// </summary>
        public static readonly DependencyProperty CurrentValueTextBrushProperty =
                DependencyProperty.Register(nameof(CurrentValueTextBrush), typeof(SolidColorBrush), typeof(TextMeter), new PropertyMetadata(Brushes.Transparent));

        public TextMeter(MeteredValue meteredValue)
        {
            MeteredValue = meteredValue;
            // This copies the current Offset, the default 0 when the control is built, into the
            // supplied MeteredValue.
            MeteredValue.Offset = Offset;

            // The rank is still null here, so this sets CurrentValueTextBrush to
            // DefaultValueTextBrush.
            UpdateValueTextBrush();
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless form builds its own MeteredValue with fixed settings and passes it to
        /// the main constructor.
        /// </summary>
        public TextMeter()
                : this(new MeteredValue() { NullValue = -140, ConversionMethod = MeteredValue.SlotValueConversionMethod.None, CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max }) { }

        public Thickness MeterBorderThickness
        {
            get => (Thickness)GetValue(MeterBorderThicknessProperty);
            set => SetValue(MeterBorderThicknessProperty, value);
        }

        public LabelPosition LabelTextPosition
        {
            get => (LabelPosition)GetValue(LabelTextPositionProperty);
            set => SetValue(LabelTextPositionProperty, value);
        }

        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public double[] TargetRange
        {
            get => (double[])GetValue(TargetRangeProperty);
            set
            {
                // This accepts null or exactly two values in ascending order, with equal bounds
                // allowed. Anything else, such as {5, 3} or a three-element array, is dropped
                // silently and the old range stays. Bindings and XAML set the value through
                // SetValue and skip this check, which is why UpdateDisplay checks the length
                // again.
                if ((value == null) || (value.Length == 2 && value[0] <= value[1]))
                {
                    SetValue(TargetRangeProperty, value);
                }
            }
        }

        public SolidColorBrush OverTargetBrush
        {
            get => (SolidColorBrush)GetValue(OverTargetBrushProperty);
            set => SetValue(OverTargetBrushProperty, value);
        }

        public SolidColorBrush UnderTargetBrush
        {
            get => (SolidColorBrush)GetValue(UnderTargetBrushProperty);
            set => SetValue(UnderTargetBrushProperty, value);
        }

        public SolidColorBrush DefaultValueTextBrush
        {
            get => (SolidColorBrush)GetValue(DefaultValueTextBrushProperty);
            set => SetValue(DefaultValueTextBrushProperty, value);
        }
        public SolidColorBrush CurrentValueTextBrush
        {
            get => (SolidColorBrush)GetValue(CurrentValueTextBrushProperty);
            set => SetValue(CurrentValueTextBrushProperty, value);
        }

        private enum ValueRelativeToTarget { Under, Within, Over }

        public enum LabelPosition { Bottom, Right }

        /// <summary>
        /// A null rank means there is no range or no real value, and the default brush is used.
        /// </summary>
        private ValueRelativeToTarget? valueRelativeToTarget;

        /// <summary>
        /// This property has only a setter. It recomputes the brush only on a real change, so
        /// repeated redraws with the same rank do not touch CurrentValueTextBrush.
        /// </summary>
        private ValueRelativeToTarget? ValRelToTarg
        {
            set
            {
                if (valueRelativeToTarget != value)
                {
                    valueRelativeToTarget = value;
                    UpdateValueTextBrush();
                }
            }
        }

        private void UpdateValueTextBrush()
        {
            // Within and null both fall to the default brush. A missing over or under brush also
            // falls back to DefaultValueTextBrush.
            switch (valueRelativeToTarget)
            {
                case ValueRelativeToTarget.Under:
                    CurrentValueTextBrush = UnderTargetBrush ?? DefaultValueTextBrush;
                    break;
                case ValueRelativeToTarget.Over:
                    CurrentValueTextBrush = OverTargetBrush ?? DefaultValueTextBrush;
                    break;
                default:
                    CurrentValueTextBrush = DefaultValueTextBrush;
                    break;
            }
        }

        protected override void UpdateDisplay()
        {
            base.UpdateDisplay();

            double actual = MeteredValue.Value;
            double[] range = TargetRange;

            // A value equal to NullValue counts as having no reading, so it is never ranked
            // against the range.
            if (actual.Equals(MeteredValue.NullValue) || range == null || range.Length != 2)
            {
                ValRelToTarg = null;
            }
            else
            {
                // Both bounds are inclusive. With range {-20, -6}, -25 gives Under, -3 gives Over,
                // and -20, -10 or -6 give Within.
                ValRelToTarg = (actual < range[0]) ? ValueRelativeToTarget.Under : (actual > range[1]) ? ValueRelativeToTarget.Over : ValueRelativeToTarget.Within;
            }
        }

        private void UpdateLabelPosition()
        {
            // In Bottom layout the value sits in row 1 and the label in row 2, each spanning four
            // columns. In Right layout they sit in columns 1 and 2, each spanning four rows.
            if (LabelTextPosition == LabelPosition.Bottom)
            {
                ValueTextBlock.SetValue(Grid.RowProperty, 1);
                ValueTextBlock.SetValue(Grid.RowSpanProperty, 1);
                ValueTextBlock.SetValue(Grid.ColumnProperty, 0);
                ValueTextBlock.SetValue(Grid.ColumnSpanProperty, 4);

                LabelTextBlock.SetValue(Grid.RowProperty, 2);
                LabelTextBlock.SetValue(Grid.RowSpanProperty, 1);
                LabelTextBlock.SetValue(Grid.ColumnProperty, 0);
                LabelTextBlock.SetValue(Grid.ColumnSpanProperty, 4);
            }
            else
            {
                ValueTextBlock.SetValue(Grid.RowProperty, 0);
                ValueTextBlock.SetValue(Grid.RowSpanProperty, 4);
                ValueTextBlock.SetValue(Grid.ColumnProperty, 1);
                ValueTextBlock.SetValue(Grid.ColumnSpanProperty, 1);

                LabelTextBlock.SetValue(Grid.RowProperty, 0);
                LabelTextBlock.SetValue(Grid.RowSpanProperty, 4);
                LabelTextBlock.SetValue(Grid.ColumnProperty, 2);
                LabelTextBlock.SetValue(Grid.ColumnSpanProperty, 1);
            }
        }
    }
}
