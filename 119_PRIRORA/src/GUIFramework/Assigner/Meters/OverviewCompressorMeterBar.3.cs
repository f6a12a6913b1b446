/*
 * Compressor meter bar that receives level updates through IHandlesMeterBarUpdates after passing
 * itself to the inherited AddBarMaskHandler in its constructor. Only the level update acts: it
 * sets PlotMaskLength, while the dimension, direction and brush callbacks do nothing.
 */
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;
using System;
using System.Windows;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace GUIFramework.Assigner.Meters
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;


    /// <summary>
    /// Interaction logic for OverviewCompressorMeterBar.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            InitializeComponent();
            AddBarMaskHandler(this);
        }


        public void UpdateMeterBarLevel(double newlevel)
        {
            // BeginInvoke queues the assignment on the control's dispatcher and returns at once,
            // so callers on any thread can report levels, and queued updates are applied in order.
            this.Dispatcher.BeginInvoke((new Action(() => PlotMaskLength = newlevel)));
        }

        public void UpdateMeterBarDimensions(double width, double height)
        {
            // not needed
        }

        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
            // not needed
        }

        public void UpdateBarMaskBrush(Brush newBrush)
        {
            // not needed
        }

        public void UpdateBarBgndBrush(Brush newBrush)
        {
            // not needed
        }
    }
}
