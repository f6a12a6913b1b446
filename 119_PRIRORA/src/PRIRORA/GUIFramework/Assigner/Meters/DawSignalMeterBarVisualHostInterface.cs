/*
 * Hosts a segmented DAW signal meter by pairing a DawMeterUpdater, which holds the segment logic,
 * with a DawSignalMeterRenderObjectSupplier, which creates the SegmentedDawMeterRenderer. The
 * constructor asks MetersVisualCreator to host the renderer. It also queues, on the meters
 * dispatcher, the wiring of that renderer and the overload handler into the updater. Until the
 * queued work runs, the updater has no handlers, so its updates reach nothing. All instances share
 * one static DispatcherTimer, which is not created in design mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class DawSignalMeterBarVisualHostInterface : MeterVisualHostInterface
    {
        private static readonly DispatcherTimer MeterTimer;
        private readonly DawMeterUpdater meterUpdater;
        private readonly DawSignalMeterRenderObjectSupplier dawMeterRenderObjectSupplier;


        // Needs to be created before any MetersVisualCreator singleton functions are called, so in the static constructor of derived classes
        static DawSignalMeterBarVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
                MeterTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(MeterSettings.MeterUpdateMs);
        }

        public DawSignalMeterBarVisualHostInterface(int numSegments, VisualWrapper barVisualWrapper, IHandlesMeterOverloadUpdates overload)
        {
            meterUpdater = new DawMeterUpdater(numSegments);
            dawMeterRenderObjectSupplier = new DawSignalMeterRenderObjectSupplier(numSegments);
            // Runs after both fields are assigned because CreateMeterVisuals uses them.
            CreateMeterVisuals(barVisualWrapper, overload);
        }


        protected override DispatcherTimer Timer
        {
            get { return MeterTimer; }
        }

        public void UpdateSegmentMargin(Thickness segmentsSpacing)
        {
            // Reaches the renderer through the supplier on the local dispatcher; it must have been
            // created by then.
            InvokeOnLocalDispatcher(() => { dawMeterRenderObjectSupplier.DawMeterRenderer.UpdateSegmentMargin(segmentsSpacing); });
        }

        public void SetDisplayOverload(bool showOverload)
        {
            // Not dispatched; the flag only affects what the next pushed update sends.
            meterUpdater.SetDisplayOverload(showOverload);
        }

        public void UpdateSegmentBrushes(Brush[] segmentBrushes, Brush bgndBrush)
        {
            InvokeOnLocalDispatcher(
                () => { dawMeterRenderObjectSupplier.DawMeterRenderer.UpdateSegmentBrushes(segmentBrushes, bgndBrush); });
        }

        private void CreateMeterVisuals(VisualWrapper barVisualWrapper, IHandlesMeterOverloadUpdates overloadHandler)
        {
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(dawMeterRenderObjectSupplier.CreateSegmentedDawMeterRenderer, barVisualWrapper);
            // Handler wiring is queued on the meters dispatcher rather than run here.
            Singleton<MetersVisualCreator>.Instance.MetersDispatcher.BeginInvoke(() => {
                                                                       meterUpdater.SetDawMeterUpdateHandler(dawMeterRenderObjectSupplier.DawMeterRenderer);
                                                                       meterUpdater.SetOverloadHandler(overloadHandler);
            });
        }

        protected override void UpdateMeter()
        {
            meterUpdater.RefreshAndUpdate();
        }

        protected override void InitialiseMeterValue()
        {
            // Initialising is the same as a normal refresh of the updater.
            UpdateMeter();
        }

        protected override void InternalSetMeterDimensions(double width, double height)
        {
            // Called directly rather than through InvokeOnLocalDispatcher, unlike the brush and
            // margin setters.
            dawMeterRenderObjectSupplier.DawMeterRenderer.UpdateMeterDimensions(width, height);
        }

        protected override void InternalSetMeterBarInfo(SingleMeterBarInfo[] barInfo)
        {
           // An empty array passes null, which the updater treats as nothing to show.
           meterUpdater.SetMeterBarInfo(barInfo.FirstOrDefault());
        }

        /// <summary>
        /// Display type has no effect on this meter.
        /// </summary>
        protected override void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            // ignore
        }
    }
}
