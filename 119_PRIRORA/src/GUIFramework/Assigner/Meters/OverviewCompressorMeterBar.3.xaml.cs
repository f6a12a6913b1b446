/*
 * Code-behind constructor for the overview compressor meter bar: it loads the XAML layout, then
 * switches the control to aliased edge rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar
    {
        public OverviewCompressorMeterBar()
        {
            this.InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
    }
}
