/*
 * Shows an on/off indicator for whether a metered level is at or over its threshold.
 * MeteredThresholdLevel holds the source, which is the first bar info, and performs the test.
 * UpdateMeter refreshes it and InitialiseMeterValue resets it. Both then call
 * UpdateIndicatorState, which notifies the renderer only when the boolean flips.
 * InitialiseHostedVisuals must run first, since it creates the OnOffIndicatorRenderer that all
 * setters and dimension updates use. All instances share one static DispatcherTimer, which is not
 * created in design mode.
 */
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
    public class AutoMixThresholdMeterVisualHostInterface : MeterVisualHostInterface
    {
        /// <summary>
        /// Initial level handed to MeteredThresholdLevel.
        /// </summary>
        private const double NoLevel = 0;
        private static readonly DispatcherTimer MeterTimer;
        /// <summary>
        /// Last state sent to the renderer; it starts false, so an initial off state sends nothing.
        /// </summary>
        private bool isAtOrOverThreshold;
        private IHandlesOnOffIndicatorUpdates indicatorUpdateHandler;
        private readonly MeteredThresholdLevel thresholdLevel;

        public AutoMixThresholdMeterVisualHostInterface()
        {
            thresholdLevel = new MeteredThresholdLevel(NoLevel);
        }

        // Needs to be created before any MetersVisualCreator singleton service calls are made in the constructor of derived classes
        static AutoMixThresholdMeterVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
                MeterTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(MeterSettings.MeterUpdateMs);
        }


        protected override DispatcherTimer Timer
        {
            get { return MeterTimer; }
        }

        public void InitialiseHostedVisuals(VisualWrapper indicatorWrapper)
        {
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(CreateIndicatorRenderer, indicatorWrapper);
        }

        public void SetIndicatorBrushes(Brush onBgndBrush, Brush offBgndBrush, Brush onTextBrush, Brush offTextBrush)
        {
            // Deferred to the local dispatcher; indicatorUpdateHandler must exist by the time the
            // action runs.
            InvokeOnLocalDispatcher(() => { indicatorUpdateHandler.UpdateBrushes(onBgndBrush, offBgndBrush, onTextBrush, offTextBrush); });
        }

        public void SetTextFontParameters(FontFamily family, FontWeight weight, FontStyle fontStyle, double fontSize)
        {
            InvokeOnLocalDispatcher(() => { indicatorUpdateHandler.UpdateFontParameters(family, weight, fontStyle, fontSize); });
        }

        public void SetIndicatorText(string onText, string offText)
        {
            InvokeOnLocalDispatcher(() => { indicatorUpdateHandler.UpdateIndicatorText(onText, offText); });
        }

        protected override void UpdateMeter()
        {
            thresholdLevel.Refresh();
            UpdateIndicatorState();
        }

        protected override void InitialiseMeterValue()
        {
            thresholdLevel.Reset();
            UpdateIndicatorState();
        }

        protected override void InternalSetMeterDimensions(double width, double height)
        {
            indicatorUpdateHandler.UpdateRenderDimensions(width, height);
        }

        protected override void InternalSetMeterBarInfo(SingleMeterBarInfo[] barInfo)
        {
            // An empty array gives a null MeterInfo; only the first element is used, and no reset
            // or redraw follows here.
            thresholdLevel.MeterInfo = barInfo.FirstOrDefault();
        }

        /// <summary>
        /// Display type has no effect on a threshold indicator.
        /// </summary>
        protected override void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType)
        {}

        private void UpdateIndicatorState()
        {
            bool levelIsAtOrOverThreshold = thresholdLevel.LevelIsAtOrOverThreshold;
            // Only transitions reach the renderer, so repeated ticks at the same state cost no
            // redraw.
            if (levelIsAtOrOverThreshold != isAtOrOverThreshold)
            {
                indicatorUpdateHandler.UpdateIndicatorState(levelIsAtOrOverThreshold);
                isAtOrOverThreshold = levelIsAtOrOverThreshold;
            }
        }

        private Visual CreateIndicatorRenderer()
        {
            OnOffIndicatorRenderer renderer = new OnOffIndicatorRenderer();
            // No creation check here; a second call replaces the stored handler.
            indicatorUpdateHandler = renderer;

            return renderer;
        }
    }
}
