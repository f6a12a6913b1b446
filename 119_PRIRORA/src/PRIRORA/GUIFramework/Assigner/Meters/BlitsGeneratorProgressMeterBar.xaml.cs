/*
 * Sizes three side-by-side segments of a progress meter bar so each one's width is its duration's
 * share of the total, and publishes each segment's left offset through dependency properties. The
 * layout is recomputed after load and after every render-size change, because both widths and
 * offsets are derived from SegmentGrid.ActualWidth.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class BlitsGeneratorProgressMeterBar
    {
        /// <summary>
        /// The three durations add up to 13400, the total set in the constructor, so the segments
        /// together fill the grid exactly; changing one of them without changing the total leaves a
        /// gap or an overflow at the right end.
        /// </summary>
        public const int SurroundIdentDuration = 4800; // 2.4*2000
        public const int StereoIdentDuration = 5400; // 2.7*2000
        public const int PhaseCheckDuration = 3200; // 1.6*2000

        /// <summary>
        /// Denominator of every width factor; set once in the constructor and never changed
        /// afterwards.
        /// </summary>
        private readonly int m_progressIndicatorDuration;

        public BlitsGeneratorProgressMeterBar()
        {
            InitializeComponent();
            m_progressIndicatorDuration = 13400;//6.7*2000
        }

        /// <summary>
        /// Left offset of the first segment; CalculateIndividualLengths always sets it to 0.
        /// </summary>
        public static readonly DependencyProperty Ident51RectLeftProperty = DependencyProperty.Register(
            "Ident51RectLeft", typeof(double), typeof(BlitsGeneratorProgressMeterBar));

        /// <summary>
        /// Set to the first segment's width, so the second segment starts where the first one ends.
        /// </summary>
        public static readonly DependencyProperty IdentStereoRectLeftProperty = DependencyProperty.Register(
            "IdentStereoRectLeft", typeof(double), typeof(BlitsGeneratorProgressMeterBar));

        /// <summary>
        /// Set to the combined widths of the two earlier segments, so the three segments abut with
        /// no gap.
        /// </summary>
        public static readonly DependencyProperty PhaseCheckRectLeftProperty = DependencyProperty.Register(
            "PhaseCheckRectLeft", typeof(double), typeof(BlitsGeneratorProgressMeterBar));

        public static readonly DependencyProperty IdentPhaseCheckSegmentBrushProperty =
            DependencyProperty.Register("IdentPhaseCheckSegmentBrush", typeof(Brush), typeof(BlitsGeneratorProgressMeterBar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IdentStereoSegmentBrushProperty =
            DependencyProperty.Register("IdentStereoSegmentBrush", typeof(Brush), typeof(BlitsGeneratorProgressMeterBar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Ident51SegmentBrushProperty =
            DependencyProperty.Register("Ident51SegmentBrush", typeof(Brush), typeof(BlitsGeneratorProgressMeterBar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ProgressIndicatorBrushProperty =
            DependencyProperty.Register("ProgressIndicatorBrush", typeof(Brush), typeof(BlitsGeneratorProgressMeterBar),
                new PropertyMetadata(null));

        public double Ident51RectLeft
        {
            get { return (double)GetValue(Ident51RectLeftProperty); }
            set { SetValue(Ident51RectLeftProperty, value); }
        }

        public double IdentStereoRectLeft
        {
            get { return (double)GetValue(IdentStereoRectLeftProperty); }
            set { SetValue(IdentStereoRectLeftProperty, value); }
        }

        public double PhaseCheckRectLeft
        {
            get { return (double)GetValue(PhaseCheckRectLeftProperty); }
            set { SetValue(PhaseCheckRectLeftProperty, value); }
        }

        public Brush IdentPhaseCheckSegmentBrush
        {
            get { return (Brush)GetValue(IdentPhaseCheckSegmentBrushProperty); }
            set { SetValue(IdentPhaseCheckSegmentBrushProperty, value); }
        }

        public Brush IdentStereoSegmentBrush
        {
            get { return (Brush)GetValue(IdentStereoSegmentBrushProperty); }
            set { SetValue(IdentStereoSegmentBrushProperty, value); }
        }

        public Brush Ident51SegmentBrush
        {
            get { return (Brush)GetValue(Ident51SegmentBrushProperty); }
            set { SetValue(Ident51SegmentBrushProperty, value); }
        }


        public Brush ProgressIndicatorBrush
        {
            get { return (Brush)GetValue(ProgressIndicatorBrushProperty); }
            set { SetValue(ProgressIndicatorBrushProperty, value); }
        }

        protected override void OnLoad(object sender, RoutedEventArgs e)
        {
            base.OnLoad(sender, e);
            CalculateIndividualLengths();
        }

        /// <summary>
        /// Recalculate so the segment widths track the new size, reading SegmentGrid.ActualWidth
        /// after the base handler has run.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CalculateIndividualLengths();
        }

        /// <summary>
        /// Widths are assigned first, then offsets, because the offsets read the widths just
        /// assigned. For an ActualWidth of 670 the widths come out as 240, 270 and 160, and the
        /// left offsets as 0, 240 and 510.
        /// </summary>
        private void CalculateIndividualLengths()
        {
            Ident51Rect.Width = (SegmentGrid.ActualWidth * ConvertDurationToWidthFactor(SurroundIdentDuration));
            IdentStereoRect.Width = (SegmentGrid.ActualWidth * ConvertDurationToWidthFactor(StereoIdentDuration));
            PhaseCheckRect.Width = (SegmentGrid.ActualWidth * ConvertDurationToWidthFactor(PhaseCheckDuration));
            Ident51RectLeft = 0;
            IdentStereoRectLeft = Ident51Rect.Width;
            PhaseCheckRectLeft = Ident51Rect.Width + IdentStereoRect.Width;
        }

        /// <summary>
        /// Returns the fraction of the total duration, e.g. 4800 / 13400 ≈ 0.358; both operands are
        /// cast to double so the division is not truncated to 0.
        /// </summary>
        private double ConvertDurationToWidthFactor(int duration)
        {
            return (double)duration / (double)m_progressIndicatorDuration;
        }
    }
}
