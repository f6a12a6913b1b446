/*
 * Draws the backdrop of an equaliser-style panel: a horizontal centre line, one vertical line per
 * entry in GridFrequencies, and, with ShowScale set, frequency labels above and below each line
 * plus level marks 2 to 20 on both sides. Everything is inset by half of EQThumbSize so the grid
 * stays within the travel of the thumbs. OnRender draws lines with the pens that CreatePens builds
 * when GridColor changes, while the label text uses the GridColor brush directly.
 */
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for EQGridDisplay.xaml
    /// </summary>
    internal partial class LineTypeEditorSerializer : UserControl
    {
        public LineTypeEditorSerializer()
        {
            InitializeComponent();
            // Each instance gets its own list because the property is registered without a
            // default, and the CLR wrapper has only a getter, so callers fill this list in place;
            // a null list would make the foreach in OnRender throw.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        /// <summary>
        /// The change callback fires only when the value actually changes, so the Transparent
        /// default never reaches CreatePens and m_gridPen stays null until GridColor is assigned.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(LineTypeEditorSerializer),
            new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register("EQThumbSize", typeof(int), typeof(LineTypeEditorSerializer), new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(LineTypeEditorSerializer));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(LineTypeEditorSerializer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty = 
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(LineTypeEditorSerializer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private Pen m_gridPen;
        private Pen m_halfGainPen;

        private void CreatePens(Brush brush)
        {
            m_gridPen = new Pen(brush, 1);
            m_gridPen.Freeze();
            m_halfGainPen = new Pen(brush, 1);
            m_halfGainPen.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((LineTypeEditorSerializer)source).CreatePens((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        public int EQThumbSize
        {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
        }

        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid)
            {
                //We can start from middle because we know the middle x and ys
                double width = ((ActualWidth - EQThumbSize) / 11);
                double xPos;
                // This is integer division, so an EQThumbSize of 23 gives an xmid of 11, not 11.5.
                double xmid = EQThumbSize / 2;
                double ymid = ActualHeight / 2;
                int frequencyIndex = 1;
                FormattedText text;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                dc.DrawLine(m_gridPen, new Point(xmid, ActualHeight / 2), new Point(ActualWidth - xmid, ActualHeight / 2));

                foreach (Frequency frequency in GridFrequencies)
                {
                    // ActualWidth minus EQThumbSize is split into eleven columns, and
                    // frequencyIndex starts at 1, so the first line sits one column in; with
                    // ActualWidth 242 and EQThumbSize 22, width is 20 and xmid is 11, and the k-th
                    // line lands at x = 20k + 11, giving 31 for the first line and 211 for the
                    // tenth.
                    xPos = width * frequencyIndex;
                    frequencyIndex++;

                    dc.DrawLine(m_gridPen, new Point(xPos + xmid, xmid), new Point(xPos + xmid, ActualHeight - xmid));
                    if (ShowScale)
                    {
                        // Values below 1000 print with default invariant formatting, while larger
                        // ones are shown in thousands rounded to a whole number, so 12000 becomes
                        // "12 K".
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(
                                frequency.Value.ToString(),
                                CultureInfo.InvariantCulture, 
                                FlowDirection.LeftToRight, 
                                new Typeface("Arial"), 
                                10, 
                                GridColor,
                                pixelsPerDip);
                        }
                        else
                        {
                            text = new FormattedText(
                                (frequency.Value / 1000).ToString("0 K"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                10,
                                GridColor,
                                pixelsPerDip);
                        }
                        // With right alignment and no maximum width, the point passed to DrawText
                        // marks the text's right edge, so each label ends on its grid line; the
                        // top copy starts 10 units above the line's upper end and the bottom copy
                        // at its lower end.
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(xPos + xmid, xmid - 10));
                        dc.DrawText(text, new Point(xPos + xmid, ActualHeight - xmid));
                    }
                    
                }
                if (ShowScale)
                {
                    // The width variable is reused as a vertical step that cuts the height minus
                    // xmid into 40 parts, and marks are placed every second step above and below
                    // the centre. With ActualHeight 211 and xmid 11 the step is 5, so mark 20 sits
                    // 100 units from ymid. Lower labels are raised by their own height, and the
                    // left copies are right-aligned while the right copies are left-aligned, so
                    // both columns sit outside the grid.
                    width = (ActualHeight - xmid) / 40;
                    for (int i = 2; i <= 20; i += 2)
                    {
                        text = new FormattedText(
                            i.ToString(),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            10,
                            GridColor,
                            pixelsPerDip);
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(xmid, ymid - (i * width)));
                        dc.DrawText(text, new Point(xmid, ymid + (i * width) - text.Height));
                        text.TextAlignment = TextAlignment.Left;
                        dc.DrawText(text, new Point(ActualWidth - xmid, ymid - (i * width)));
                        dc.DrawText(text, new Point(ActualWidth - xmid, ymid + (i * width) - text.Height));
                    }
                }
            }
        }
    }
}
