using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The plots of a compressor's and a gate's transfer curves; its style draws the curves and,
    /// when ShowRaster is set, the raster behind them. Other controls share ShowRaster with it.
    /// </summary>
    public class DynamicsPlotsControl : Control
    {
        public static readonly DependencyProperty ShowRasterProperty =
            DependencyProperty.Register(nameof(ShowRaster), typeof(bool), typeof(DynamicsPlotsControl),
                                        new FrameworkPropertyMetadata(false));

        public bool ShowRaster
        {
            get { return (bool)GetValue(ShowRasterProperty); }
            set { SetValue(ShowRasterProperty, value); }
        }
    }
}
