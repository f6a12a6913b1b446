/*
 * Creates and holds the single SegmentedDawMeterRenderer for a meter with a fixed segment count.
 * CreateSegmentedDawMeterRenderer serves as the hosting factory and stores its result, so
 * DawMeterRenderer is null until that runs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class DawSignalMeterRenderObjectSupplier
    {
        private readonly int segments;
        private IHandlesSegmentedDawMeterUpdates dawMeterRenderer;

        public DawSignalMeterRenderObjectSupplier(int numMeterSegments)
        {
            this.segments = numMeterSegments;
        }
        public IHandlesSegmentedDawMeterUpdates DawMeterRenderer
        {
            get { return dawMeterRenderer; }
            private set { dawMeterRenderer = value; }
        }

        public FrameworkElement CreateSegmentedDawMeterRenderer()
        {
            // Only one renderer may be created per supplier.
            PriroraAssert.Assert(DawMeterRenderer == null);
            SegmentedDawMeterRenderer renderer = new SegmentedDawMeterRenderer(segments);
            DawMeterRenderer = renderer;
            return renderer;
        }

    }
}
