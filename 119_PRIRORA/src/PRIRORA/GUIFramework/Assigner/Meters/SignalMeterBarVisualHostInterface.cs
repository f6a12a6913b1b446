/*
 * Connects one signal meter bar, with an optional peak-hold line and an overload indicator, to a
 * SignalMeterBarUpdater and the renderers that draw it. The constructor builds the renderers
 * inside hosted visuals and, on the local dispatcher, registers them as the updater's handlers.
 * After that, the base class's hooks for timer ticks, sizing, bar info and display type feed the
 * updater, which sends heights back to those renderers. Every instance shares one static update
 * timer.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Threading;

    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;
    using PRIRORA.WpfCustomControls;

    public class SignalMeterBarVisualHostInterface : MeterVisualHostInterface
    {
        /// <summary>
        /// Read once, by the static constructor, to build the shared peak-hold brush.
        /// </summary>
        public static Color SignalPeakHoldLineColor = Color.FromRgb(211, 255, 255);

        private static readonly Brush SignalPeakHoldLineBrush;
        /// <summary>
        /// Static and created only outside design mode, so in the designer Timer returns null.
        /// </summary>
        private static readonly DispatcherTimer MeterUpdateTimer;
        private readonly SignalMeterBarUpdater updater;
        private readonly SignalMeterRenderObjectSupplier renderers;

        static SignalMeterBarVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
            {
                MeterUpdateTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(MeterSettings.MeterUpdateMs);
            }
           
            // Frozen, so the single brush can be shared by every instance and used from any
            // thread.
            SignalPeakHoldLineBrush = (Brush)new SolidColorBrush(SignalPeakHoldLineColor).GetAsFrozen();
        }

        public SignalMeterBarVisualHostInterface(
            VisualWrapper signal,
            VisualWrapper peak,
            IHandlesMeterOverloadUpdates overload)
        {
            PriroraAssert.Assert(signal != null);

            // Starts as SignalSmall until a display type is set.
            this.updater = new SignalMeterBarUpdater(MeterDisplayType.SignalSmall);
            this.renderers = new SignalMeterRenderObjectSupplier();

            this.CreateAndArrange(signal, peak, overload);
        }

        protected override DispatcherTimer Timer => MeterUpdateTimer;

        public void SetDisplayPeak(bool peaksOn)
        {
            this.updater.SetDisplayPeak(peaksOn);
        }

        protected override void UpdateMeter()
        {
            this.updater.RefreshAndUpdate();
        }

        protected override void InitialiseMeterValue()
        {
            this.updater.ReinitialiseMeter();
        }

        protected override void InternalSetMeterDimensions(double width, double height)
        {
            // The height goes to the updater, which recomputes and resends levels; the peak
            // renderer is null when no peak host was given.
            this.updater.SetMaxSignalDisplayHeight(height);
            this.renderers.BarRenderer.UpdateMeterBarDimensions(width, height);
            this.renderers.PeakHoldRenderer?.UpdatePeakHoldDimensions(width, height);
        }

        protected override void InternalSetMeterBarInfo(SingleMeterBarInfo[] barInfo)
        {
            // Only the first bar info is used; an empty array passes null, which the updater
            // stores without reinitialising.
            this.updater.SetMeterBarInfo(barInfo.FirstOrDefault());
        }

        protected override void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            this.updater.SetMeterDisplayType(meterDisplayType);
        }

        public void SetDisplayOverload(bool showOverload)
        {
            this.updater.SetDisplayOverload(showOverload);
        }

        public void SetLazyUpdate(bool lazyUpdate)
        {
            this.updater.SetLazyUpdate(lazyUpdate);
        }

        public void SetMeterBarMaskBrush(Brush barBrush)
        {
            // Runs on the local dispatcher, like the handler wiring in CreateAndArrange.
            this.InvokeOnLocalDispatcher(
                () => this.renderers.BarRenderer.UpdateBarMaskBrush(barBrush));
        }

        public void SetMeterBarBackgroundBrush(Brush bgndBrush)
        {
            this.InvokeOnLocalDispatcher(
                () => this.renderers.BarRenderer.UpdateBarBgndBrush(bgndBrush));
        }

        private void CreateAndArrange(
            VisualWrapper meterBarVisualHost,
            VisualWrapper meterPeakHoldVisualHost,
            IHandlesMeterOverloadUpdates overload)
        {
            // The factory delegate stores the new renderer in renderers, and the lambdas below
            // read that property when they run, not when they are queued.
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(
                this.renderers.CreateSignalMeterBarRenderer,
                meterBarVisualHost);

            this.InvokeOnLocalDispatcher(() =>
                {
                    this.updater.SetMeterBarUpdateHandler(this.renderers.BarRenderer);
                    // Without an overload handler, overload changes are tracked but not sent.
                    if (overload != null)
                    {
                        this.updater.SetOverloadUpdateHandler(overload);
                    }
                });

            // With no peak host there is no peak renderer or peak handler, so peak heights are
            // computed but sent nowhere.
            if (meterPeakHoldVisualHost != null)
            {
                Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(
                    this.renderers.CreateSignalPeakHoldRenderer,
                    meterPeakHoldVisualHost);

                this.InvokeOnLocalDispatcher(() =>
                    {
                        this.updater.SetPeakHoldUpdateHandler(this.renderers.PeakHoldRenderer);
                        this.renderers.PeakHoldRenderer.UpdatePeakHoldLineBrush(
                            SignalPeakHoldLineBrush);
                     });
            }
        }

    }
}
