/*
 * Draws a background grid under the control's content: a centered horizontal line, one vertical
 * line per entry in GridFrequencies with optional frequency labels above and below it, and
 * optional labels 2 to 20 mirrored above and below the center on both sides. Setting GridColor
 * runs OnGridColorPropertyChanged, which builds the frozen pen that OnRender strokes the lines
 * with, while the labels take the GridColor brush directly. The constructor gives each instance
 * its own empty frequency list, which callers fill through the GridFrequencies getter. EQThumbSize
 * sets the margin kept clear at the edges, and half of it is the inset on every side.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrariTor
{
    /// <summary>
    /// Логика взаимодействия для DeviceAttributeDirectoryManager.xaml
    /// </summary>
    internal partial class DeviceAttributeDirectoryManager : UserControl
    {
        public DeviceAttributeDirectoryManager()
        {
            InitializeComponent();

            // GridFrequencies is registered with no default, so without this list it would be null
            // and the foreach in OnRender would throw; setting it here also gives every control
            // its own list, which can only be filled through the getter because the wrapper has no
            // setter.
            this.SetValue(GridFrequenciesProperty, new List<PRIRORA.DisplayUtils.Frequency>());
        }

        /// <summary>
        /// Color property
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor",
            typeof(Brush),
            typeof(DeviceAttributeDirectoryManager),
            new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged))
        );

        /// <summary>
        /// Margin width in pixels: OnRender subtracts it from the width and height before dividing
        /// them into steps, and uses half of it as the inset on every side, computed by integer
        /// division so 22 and 23 both give 11.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register(
            "EQThumbSize",
            typeof(int),
            typeof(DeviceAttributeDirectoryManager),
            new PropertyMetadata(22)
        );

        /// <summary>
        /// Frequencies default values property
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(
            "GridFrequencies",
            typeof(List<PRIRORA.DisplayUtils.Frequency>),
            typeof(DeviceAttributeDirectoryManager)
        );

        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            "ShowGrid",
            typeof(bool),
            typeof(DeviceAttributeDirectoryManager),
            new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)

        );

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
            "ShowScale",
            typeof(bool),
            typeof(DeviceAttributeDirectoryManager),
             new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        /// <summary>
        /// Pen for every grid line; it stays null until GridColor first changes, because the change
        /// callback does not run for the Transparent default.
        /// </summary>
        private Pen captionID;

        private Pen firstAddress;

        /// <param name="captionID"></param>
        private void DisconnectEditor(Brush captionID)
        {
            // Freezing makes the pen unmodifiable, so a new GridColor replaces the pens instead of
            // editing them.
            this.captionID = new Pen(captionID, 1);
            this.captionID.Freeze();

            firstAddress = new Pen(captionID, 1);
            firstAddress.Freeze();
        }

        /// <summary>
        /// OnGridColorPropertyChanged
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((DeviceAttributeDirectoryManager)source).DisconnectEditor((Brush)e.NewValue);

        }

        /// <summary>
        /// Property wrapper
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// Property wrapper
        /// </summary>
        public int EQThumbSize
        {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        /// <summary>
        /// Property wrapper
        /// </summary>
        public List<PRIRORA.DisplayUtils.Frequency> GridFrequencies
        {
            get { return (List<PRIRORA.DisplayUtils.Frequency>)GetValue(GridFrequenciesProperty); }
        }

        /// <summary>
        /// Property wrapper
        /// </summary>
        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// Property wrapper
        /// </summary>
        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        /// <summary>
        /// OnRender
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The properties of this control are registered without AffectsRender, so changing
            // ShowGrid, ShowScale or EQThumbSize does not by itself schedule a new OnRender.
            if (ShowGrid)
            {
                // Splits the width left after the margin into 11 equal steps; with ActualWidth 352
                // and EQThumbSize 22 the step is 330 / 11 = 30.
                double drawStep = (ActualWidth - EQThumbSize) / 11;
                double startDrawPosition;
                double deltaX = EQThumbSize / 2;
                double deltaY = ActualHeight / 2;


                FormattedText tx;
                int counter = 1;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                //draw a centered line horizontal
                dc.DrawLine(captionID, new Point(deltaX, ActualHeight / 2), new Point(ActualWidth - deltaX, ActualHeight / 2));

                #region draw vertical lines and scale
                foreach (var freq in GridFrequencies)
                {
                    // counter starts at 1, so the first line sits one step in: with step 30 and
                    // deltaX 11 the lines fall at x = 41, 71, 101 and so on, an 11th lands exactly
                    // on ActualWidth - deltaX and any later ones fall beyond it.
                    startDrawPosition = drawStep * counter;
                    counter++;
                    //draw a line
                    dc.DrawLine(captionID, new Point(startDrawPosition + deltaX, deltaX), new Point(startDrawPosition + deltaX, ActualHeight - deltaX));

                    // Values under 1000 print as they are; larger ones are divided by 1000 and
                    // rounded to a whole number with a K suffix, so 2400 prints as 2 K.
                    if (ShowScale)
                    {
                        //draw frequencies
                        if (freq.Value < 1000)
                            tx = new FormattedText(freq.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), 10, this.GridColor, pixelsPerDip);
                        else
                            tx = new FormattedText((freq.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), 10, this.GridColor, pixelsPerDip);


                        // Right alignment makes the origin the text's right edge, so each label
                        // ends at its grid line; the top copy is raised by the 10-pixel font size
                        // above the inset and the bottom copy starts at the lower inset.
                        tx.TextAlignment = TextAlignment.Right;
                        //draw line above
                        dc.DrawText(tx, new Point(startDrawPosition + deltaX, deltaX - 10));
                        //draw line below
                        dc.DrawText(tx, new Point(startDrawPosition + deltaX, ActualHeight - deltaX));
                    }
                }
                #endregion

                #region Draw plus-minus scale
                if (ShowScale)
                {
                    // startDrawPosition is reused as a vertical unit: the height less the margin
                    // divided by 40, so 20 units span each half. With ActualHeight 222 and
                    // EQThumbSize 22 the unit is 5, and the label for v = 20 sits 100 pixels from
                    // the center at 111, that is at y 11 and 211, the insets.
                    startDrawPosition = (ActualHeight - EQThumbSize) / 40;
                    for (int v = 2; v <= 20; v += 2)
                    {

                        tx = new FormattedText(v.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), 10, this.GridColor, pixelsPerDip);
                        // Right alignment at x = deltaX puts the left labels inside the left
                        // margin; the upper labels hang down from their mark and the lower ones
                        // subtract tx.Height so they sit above it, keeping each pair symmetric
                        // about the center line.
                        tx.TextAlignment = TextAlignment.Right;

                        //draw left scale
                        //top
                        dc.DrawText(tx, new Point(deltaX, deltaY - v * startDrawPosition));
                        //bottom
                        dc.DrawText(tx, new Point(deltaX, deltaY + v * startDrawPosition - tx.Height));

                        // The same FormattedText is reused with left alignment, so the right-hand
                        // labels start at ActualWidth - deltaX and extend into the right margin.
                        tx.TextAlignment = TextAlignment.Left;

                        //draw right scale
                        //top
                        dc.DrawText(tx, new Point(ActualWidth - deltaX, deltaY - v * startDrawPosition));
                        //bottom
                        dc.DrawText(tx, new Point(ActualWidth - deltaX, deltaY + v * startDrawPosition - tx.Height));
                    }
                }
                #endregion
            }
        }
    }
}
