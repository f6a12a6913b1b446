/*
 * Creates the bar and peak-hold renderers on request and keeps each one in a property, so the
 * caller can host the returned element and then use the same object as an update handler. Each
 * create method asserts that it runs at most once.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System.Windows;

    using PRIRORA.UtilsLib;

    public class SignalMeterRenderObjectSupplier
    {
        public IHandlesMeterBarUpdates BarRenderer { get; private set; }

        public IHandlesMeterPeakHoldUpdates PeakHoldRenderer { get; private set; }

        public FrameworkElement CreateSignalMeterBarRenderer()
        {
            PriroraAssert.Assert(this.BarRenderer == null);

            var ren = new MeterBarRenderer(MaskDrawDirection.TopToBottom);
            this.BarRenderer = ren;
            return ren;
        }

        public FrameworkElement CreateSignalPeakHoldRenderer()
        {
            PriroraAssert.Assert(this.PeakHoldRenderer == null);

            var ren = new PeakHoldRenderer();
            this.PeakHoldRenderer = ren;
            return ren;
        }
    }
}
