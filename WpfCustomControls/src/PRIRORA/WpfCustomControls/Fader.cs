using System;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The faders' slider. It tells where its zero value (the null mark) stands along it, so that
    /// the views around it can draw a zero mark beside it.
    /// </summary>
    public class Fader : Slider
    {
        private static readonly DependencyPropertyKey NullMarkPositionPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(NullMarkPosition), typeof(double), typeof(Fader),
                                                new PropertyMetadata(0.0, OnNullMarkPositionChanged));

        public static readonly DependencyProperty NullMarkPositionProperty = NullMarkPositionPropertyKey.DependencyProperty;

        public Fader()
        {
            SizeChanged += (sender, e) => UpdateNullMarkPosition();
        }

        /// <summary>
        /// The distance of the zero value from the fader's minimum end (its bottom when vertical,
        /// its left when horizontal), in device-independent pixels; a range without zero puts it at
        /// the nearer end.
        /// </summary>
        public double NullMarkPosition
        {
            get { return (double)GetValue(NullMarkPositionProperty); }
            private set { SetValue(NullMarkPositionPropertyKey, value); }
        }

        public event EventHandler NullMarkPositionChanged;

        /// <summary>
        /// Where zero stands on a fader of the given length and range, measured from the minimum
        /// end; a range without zero puts it at the nearer end, an empty range at the minimum end.
        /// </summary>
        private static double GetNullMarkPosition(double minimum, double maximum, double length)
        {
            if (maximum <= minimum)
                return 0.0;

            double proportion = (0.0 - minimum) / (maximum - minimum);
            return Math.Max(0.0, Math.Min(1.0, proportion)) * length;
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            UpdateNullMarkPosition();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            UpdateNullMarkPosition();
        }

        private void UpdateNullMarkPosition()
        {
            double length = Orientation == Orientation.Vertical ? ActualHeight : ActualWidth;
            NullMarkPosition = GetNullMarkPosition(Minimum, Maximum, length);
        }

        private static void OnNullMarkPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fader = (Fader)d;
            fader.NullMarkPositionChanged?.Invoke(fader, EventArgs.Empty);
        }
    }
}
