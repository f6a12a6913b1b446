/*
 * Builds a compressor meter bar by loading its XAML layout and then switching the whole control to
 * aliased edge rendering; the class adds nothing else to its CompressorMeterBar base.
 */
using System.Windows;
using System.Windows.Media;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    //--------------------------------------------------------------------------
    // Class "OverviewCompressorMeterBar"
    //    Implements "CompressorMeterBar".
    //--------------------------------------------------------------------------
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar
    {
        //----------------------------------------------------------------------
        //	Constructor
        //----------------------------------------------------------------------
        public OverviewCompressorMeterBar()
        {
            // Loads the XAML and fills Root, State and borderMeter; any later call returns at once
            // because _contentLoaded is already set.
            InitializeComponent();

            // The meter edges are drawn aliased.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
    }
}
