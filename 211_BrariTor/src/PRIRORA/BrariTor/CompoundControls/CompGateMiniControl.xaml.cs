/*
 * A WPF user control that holds the look of a compressor curve and a gate curve as dependency
 * properties: a stroke and a fill brush for each, a dotted-gate flag and a raster flag. Because
 * they are dependency properties, a parent can set, bind or style each value from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.BrariTor.CompoundControls
{
    /// <summary>
    /// Interaction logic for CompGateMiniControl.xaml
    /// </summary>
    public partial class CompGateMiniControl : UserControl
    {
        public CompGateMiniControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The stroke properties are registered without metadata, so they start as null. The fill
        /// properties start as Transparent and DottedGate starts as false.
        /// </summary>
        public static readonly DependencyProperty CompressorPlotStrokeProperty = DependencyProperty.Register("CompressorPlotStroke", typeof(Brush), typeof(CompGateMiniControl));
        public static readonly DependencyProperty CompressorPlotFillProperty = DependencyProperty.Register("CompressorPlotFill", typeof(Brush), typeof(CompGateMiniControl), new FrameworkPropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty GatePlotStrokeProperty = DependencyProperty.Register("GatePlotStroke", typeof(Brush), typeof(CompGateMiniControl));
        public static readonly DependencyProperty GatePlotFillProperty = DependencyProperty.Register("GatePlotFill", typeof(Brush), typeof(CompGateMiniControl), new FrameworkPropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty DottedGateProperty = DependencyProperty.Register("DottedGate", typeof(bool), typeof(CompGateMiniControl), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// AddOwner does not register a new property. It makes this type a second owner of
        /// DynamicsPlotsControl's ShowRaster property, so both types share the same identifier and
        /// default metadata.
        /// </summary>
        public static readonly DependencyProperty ShowRasterProperty = PRIRORA.WpfCustomControls.DynamicsPlotsControl.ShowRasterProperty.AddOwner(typeof(CompGateMiniControl));

        /// <summary>
        /// Each wrapper only calls GetValue or SetValue. Bindings and styles bypass these wrappers,
        /// so any extra logic added here would not run for them.
        /// </summary>
        public Brush CompressorPlotStroke { get { return (Brush)GetValue(CompressorPlotStrokeProperty); } set { SetValue(CompressorPlotStrokeProperty, value); } }
        public Brush CompressorPlotFill { get { return (Brush)GetValue(CompressorPlotFillProperty); } set { SetValue(CompressorPlotFillProperty, value); } }
        public Brush GatePlotStroke { get { return (Brush)GetValue(GatePlotStrokeProperty); } set { SetValue(GatePlotStrokeProperty, value); } }
        public Brush GatePlotFill { get { return (Brush)GetValue(GatePlotFillProperty); } set { SetValue(GatePlotFillProperty, value); } }
        public bool DottedGate { get { return (bool)GetValue(DottedGateProperty); } set { SetValue(DottedGateProperty, value); } }
        public bool ShowRaster { get { return (bool)GetValue(ShowRasterProperty); } set { SetValue(ShowRasterProperty, value); } }
    }
}
