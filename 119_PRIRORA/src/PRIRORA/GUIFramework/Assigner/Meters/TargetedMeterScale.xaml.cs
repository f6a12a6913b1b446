/*
 * Draws the numeric labels and tick lines of a scale that sits beside a vertical meter bar. Each
 * value in TextLabelValues or LineMarkerValues is turned into a height above the bottom of the
 * control through MeterTableScale.GetMeterFill, MeterBarHeight and ExtentBelowMeterBar. Each item
 * gets BrushOverTarget when its value is above Target and BrushUnderTarget otherwise. Most
 * properties call UpdateScale when they change, and it rebuilds every label and line from scratch
 * in the labelsGrid, leftLinesGrid and rightLinesGrid children. TextLabelStyle and the two
 * line-visibility properties have no change callback here, so a new TextLabelStyle is only applied
 * at the next rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PRIRORA.MeterSlotsLib;
using Point = System.Windows.Point;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for TargetedMeterScale.xaml
    /// </summary>
    public partial class TargetedMeterScale
    {
        /// <summary>
        /// Every property registered with the UpdateScale callback triggers a full redraw, so
        /// setting several of them in a row rebuilds the scale once per property.
        /// </summary>
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(double), typeof(TargetedMeterScale), new PropertyMetadata(0.0, (d, e) => ((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty BrushOverTargetProperty = DependencyProperty.Register("BrushOverTarget", typeof(Brush), typeof(TargetedMeterScale), new PropertyMetadata(Brushes.White,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty BrushUnderTargetProperty = DependencyProperty.Register("BrushUnderTarget", typeof(Brush), typeof(TargetedMeterScale), new PropertyMetadata(Brushes.White,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty LeftLinesVisibilityProperty = DependencyProperty.Register("LeftLinesVisibility", typeof(Visibility), typeof(TargetedMeterScale), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty RightLinesVisibilityProperty = DependencyProperty.Register("RightLinesVisibility", typeof(Visibility), typeof(TargetedMeterScale), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty ScaleTypeProperty = DependencyProperty.Register("ScaleType", typeof(MeterDisplayType), typeof(TargetedMeterScale), new PropertyMetadata(default(MeterDisplayType),(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty TextDisplayOffsetProperty = DependencyProperty.Register("TextDisplayOffset", typeof(double), typeof(TargetedMeterScale), new PropertyMetadata(0.0,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty TextLabelValuesProperty = DependencyProperty.Register("TextLabelValues", typeof(double[]),typeof(TargetedMeterScale), new PropertyMetadata(null,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty LineMarkerValuesProperty = DependencyProperty.Register("LineMarkerValues", typeof(double[]), typeof(TargetedMeterScale), new PropertyMetadata(null,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty TextLabelStyleProperty = DependencyProperty.Register("TextLabelStyle", typeof(Style), typeof(TargetedMeterScale), new PropertyMetadata(null));
        public static readonly DependencyProperty MeterBarHeightProperty = DependencyProperty.Register("MeterBarHeight", typeof(double), typeof(TargetedMeterScale), new PropertyMetadata(0.0,(d,e)=>((TargetedMeterScale)d).UpdateScale()));
        public static readonly DependencyProperty ExtentBelowMeterBarProperty = DependencyProperty.Register("ExtentBelowMeterBar", typeof(double), typeof(TargetedMeterScale), new PropertyMetadata(0.0,(d,e)=>((TargetedMeterScale)d).UpdateScale()));

        public double Target
        {
            get { return (double) GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public Brush BrushOverTarget
        {
            get { return (Brush) GetValue(BrushOverTargetProperty); }
            set { SetValue(BrushOverTargetProperty, value); }
        }

        public Brush BrushUnderTarget
        {
            get { return (Brush) GetValue(BrushUnderTargetProperty); }
            set { SetValue(BrushUnderTargetProperty, value); }
        }

        public Visibility LeftLinesVisibility
        {
            get { return (Visibility) GetValue(LeftLinesVisibilityProperty); }
            set { SetValue(LeftLinesVisibilityProperty, value); }
        }

        public Visibility RightLinesVisibility
        {
            get { return (Visibility) GetValue(RightLinesVisibilityProperty); }
            set { SetValue(RightLinesVisibilityProperty, value); }
        }

        public MeterDisplayType ScaleType
        {
            get { return (MeterDisplayType) GetValue(ScaleTypeProperty); }
            set { SetValue(ScaleTypeProperty, value); }
        }

        public double TextDisplayOffset
        {
            get { return (double) GetValue(TextDisplayOffsetProperty); }
            set { SetValue(TextDisplayOffsetProperty, value); }
        }

        public double[] TextLabelValues
        {
            get { return (double[]) GetValue(TextLabelValuesProperty); }
            set { SetValue(TextLabelValuesProperty, value); }
        }

        public double[] LineMarkerValues
        {
            get { return (double[]) GetValue(LineMarkerValuesProperty); }
            set { SetValue(LineMarkerValuesProperty, value); }
        }
        public Style TextLabelStyle
        {
            get { return (Style) GetValue(TextLabelStyleProperty); }
            set { SetValue(TextLabelStyleProperty, value); }
        }

        public double MeterBarHeight
        {
            get { return (double)GetValue(MeterBarHeightProperty); }
            set { SetValue(MeterBarHeightProperty, value); }
        }

        public double ExtentBelowMeterBar
        {
            get { return (double) GetValue(ExtentBelowMeterBarProperty); }
            set { SetValue(ExtentBelowMeterBarProperty, value); }
        }

        public TargetedMeterScale()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Converts a fill value into a bottom margin in device-independent units. The fill is
        /// scaled by MeterBarHeight and floored so marks land on whole units, then offset by the
        /// space below the bar. For example, fill 0.5 with MeterBarHeight 101 and
        /// ExtentBelowMeterBar 4 gives floor(50.5) + 4 = 54.
        /// </summary>
        private double FillToPosition(double fill)
        {
            return Math.Floor(fill * MeterBarHeight) + ExtentBelowMeterBar;

        }

        private void UpdateScale()
        {
            // Clearing first keeps repeated calls from stacking duplicate labels and lines, since
            // every callback re-adds all children.
            labelsGrid.Children.Clear();
            leftLinesGrid.Children.Clear();
            rightLinesGrid.Children.Clear();

            var textLabels = TextLabelValues;
            // A null array simply draws no labels. An empty array has the same effect.
            if (textLabels != null)
            {
                foreach (var label in textLabels)
                {
                    // ScaleType selects how GetMeterFill maps the value, so changing it moves
                    // every mark.
                    var labelPosition = FillToPosition(MeterTableScale.GetMeterFill(label, ScaleType));

                    // A label equal to Target counts as under target because the comparison is
                    // strict. The text is the label minus TextDisplayOffset rounded to a whole
                    // number, so label 85 with offset 100 shows "-15".
                    var textBlock = new TextBlock
                    {
                        Style = TextLabelStyle,
                        Foreground = label > Target ? BrushOverTarget : BrushUnderTarget,
                        Text = (label - TextDisplayOffset).ToString("0"),
                        VerticalAlignment = VerticalAlignment.Bottom,
                        HorizontalAlignment = HorizontalAlignment.Right
                    };

                    // Bottom alignment plus a bottom margin places the block at the computed
                    // height. Subtracting half the font size lowers it so the text sits roughly
                    // centred on the mark. FontSize is read before the block is added to the grid.
                    textBlock.Margin = new Thickness(0, 0, 0, labelPosition - 0.5*textBlock.FontSize);

                    labelsGrid.Children.Add(textBlock);
                }
            }

            var lineMarkers = LineMarkerValues;
            // Same null handling as the labels. Each marker value produces one line on each side.
            if (lineMarkers != null)
            {
                foreach (var lineMarker in lineMarkers)
                {
                    var lineMarkerPosition = FillToPosition(MeterTableScale.GetMeterFill(lineMarker, ScaleType));
                    var lineMarkerFill = lineMarker > Target ? BrushOverTarget : BrushUnderTarget;

                    // A one-unit-high bar whose bottom margin is the position minus one has its
                    // top edge exactly at the computed position.
                    var marker1 = new Rectangle
                    {
                        Height = 1,
                        Fill = lineMarkerFill,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Margin = new Thickness(0, 0, 0, lineMarkerPosition - 1)
                    };

                    // A second, identical rectangle is needed because a WPF element can only have
                    // one parent, so the same instance cannot go in both grids.
                    var marker2 = new Rectangle
                    {
                        Height = 1,
                        Fill = lineMarkerFill,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Margin = new Thickness(0, 0, 0, lineMarkerPosition - 1)
                    };

                    // The left and right copies go into separate grids so each side can be shown
                    // or hidden on its own.
                    leftLinesGrid.Children.Add(marker1);
                    rightLinesGrid.Children.Add(marker2);
                }
            }
        }

        
    }
}
