/*
 * Drives a three-light gate meter display: it creates a TrafficLightMeterRenderer through
 * MetersVisualCreator, hands it brushes, size and orientation, and on ticks of one static
 * DispatcherTimer shared by every instance turns the metered gate level's closed, transition and
 * open LED intensities into light opacities. Every public setter except SetMeterIn re-queues
 * itself with BeginInvoke onto the timer's dispatcher when called from another thread, so it
 * returns before the change lands and calls made from one thread apply in order. The renderer
 * exists only once UpdateStub has run, and ticks reach this instance only after
 * SetRefreshEnabled(true).
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals
{
    public class TrafficLightMeterVisualHostInterface
    {
        /// <summary>
        /// Shared by all instances; each instance with refresh enabled adds its own Tick handler.
        /// It is left null in design mode.
        /// </summary>
        private static readonly DispatcherTimer UpdateTimer;

        private IHandlesTrafficLightMeterUpdates trafficLightMeterRenderer;
        /// <summary>
        /// True while UpdateClosedIndicators is attached to UpdateTimer.Tick.
        /// </summary>
        private bool refreshEnabled;
        private bool meterIn;
        /// <summary>
        /// Opacities last sent to the renderer, compared against on each tick to skip pushes that
        /// would change nothing; they start at 0.
        /// </summary>
        private double lastClosedOpenness;
        private double lastTransitionOpenness;
        private double lastOpenOpenness;

        static TrafficLightMeterVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
            {
                UpdateTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(40d);
            }
        }

        public TrafficLightMeterVisualHostInterface()
        {
        }

        /// <summary>
        /// The thread owning UpdateTimer, onto which the setters marshal their work so the renderer
        /// and level are only touched there.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get { return UpdateTimer.Dispatcher; }
        }

        private IMeteredGateTrafficLightLevel MeteredTrafficLightLevel { get; set; }

        public bool HasMeteredLevel
        {
            get { return this.MeteredTrafficLightLevel != null; }
        }

        private bool MeterIn
        {
            get { return this.meterIn; }
            set { this.meterIn = value; }
        }

        /// <summary>
        /// Factory handed to MetersVisualCreator; it is the only place the renderer is assigned,
        /// and the assert requires it to run at most once per instance.
        /// </summary>
        private FrameworkElement UpdateStub()
        {
            PriroraAssert.Assert(this.trafficLightMeterRenderer == null);
            TrafficLightMeterRenderer instance = new TrafficLightMeterRenderer();
            this.trafficLightMeterRenderer = instance;

            return instance;
        }

        public void InitialiseHostedVisuals(VisualWrapper barMaskWrapper)
        {
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(UpdateStub, barMaskWrapper);
        }

        /// <summary>
        /// Not marshalled: the flag is written on the calling thread and only read by later ticks.
        /// </summary>
        public void SetMeterIn(bool meterIn)
        {
            this.MeterIn = meterIn;
        }

        /// <summary>
        /// Each setter below follows one pattern: off the dispatcher thread it queues a call to
        /// itself with the same arguments and returns, so the body only runs on that thread.
        /// </summary>
        public void SetRenderDimensions(double width, double height)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetRenderDimensions(width, height)));
                return;
            }
            this.trafficLightMeterRenderer.UpdateMeterDimensions(width, height);
        }

        public void SetTrafficLightBrushes(Brush closedBrush, Brush transitionBrush, Brush openBrush)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetTrafficLightBrushes(closedBrush, transitionBrush, openBrush)));
                return;
            }
            this.trafficLightMeterRenderer.UpdateRectangleBrushes(closedBrush, transitionBrush, openBrush);
        }

        public void SetOrientation(System.Windows.Controls.Orientation orientation)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetOrientation(orientation)));
                return;
            }
            this.trafficLightMeterRenderer.UpdateOrientation(orientation);
        }

        /// <summary>
        /// Requires SetMeteredTrafficLightLevel to have stored a level first; queued calls made
        /// from one thread keep that order.
        /// </summary>
        public void SetMeterBarInfo(MeterFormatConverter.SingleMeterBarInfo barInfo)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetMeterBarInfo(barInfo)));
                return;
            }
            this.MeteredTrafficLightLevel.MeterInfo = barInfo;
        }

        public void SetMeteredTrafficLightLevel(IMeteredGateTrafficLightLevel level)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetMeteredTrafficLightLevel(level)));
                return;
            }
            this.MeteredTrafficLightLevel = level;
        }


        /// <summary>
        /// Attaches or detaches this instance's tick handler on the shared timer; the equality
        /// check stops a second enable from attaching the handler twice, which would run the update
        /// twice per tick.
        /// </summary>
        public void SetRefreshEnabled(bool enabled)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetRefreshEnabled(enabled)));
                return;
            }
            if (enabled == this.refreshEnabled)
            {
                return;
            }
            if (enabled)
            {
                UpdateTimer.Tick += UpdateClosedIndicators;
            }
            else
            {
                UpdateTimer.Tick -= UpdateClosedIndicators;
            }
            this.refreshEnabled = enabled;
        }

        private void UpdateClosedIndicators(object sender, EventArgs eventArgs)
        {
            // Opacities default to 0, so the lights go dark whenever the meter is not in, no level
            // is set, or the level reports MeterOffViaDsp.
            double closedBrushOpacity = 0.0f;
            double transitionBrushOpacity = 0.0f;
            double openBrushOpacity = 0.0f;
            if (this.HasMeteredLevel)
            {
                // The level is refreshed even when the meter is out, before its intensities are
                // read.
                this.MeteredTrafficLightLevel.Refresh();
            }
            if (this.MeterIn && this.HasMeteredLevel && !this.MeteredTrafficLightLevel.MeterOffViaDsp)
            {
                closedBrushOpacity = this.MeteredTrafficLightLevel.ClosedLedIntensity;
                transitionBrushOpacity = this.MeteredTrafficLightLevel.TransitionLedIntensity;
                openBrushOpacity = this.MeteredTrafficLightLevel.OpenLedIntensity;
            }
            // Only pushes when some light moved by more than the threshold, then updates all three
            // last values together. Example: last closed 0.500 and new 0.501 differ by 0.001, so
            // nothing is sent unless another light changed; 0.503 would be sent.
            if (BrushChanged(closedBrushOpacity, this.lastClosedOpenness) ||
                BrushChanged(transitionBrushOpacity, this.lastTransitionOpenness) ||
                BrushChanged(openBrushOpacity, this.lastOpenOpenness))
            {
                this.trafficLightMeterRenderer.UpdateRectangleOpacities(closedBrushOpacity, transitionBrushOpacity, openBrushOpacity);
                this.lastClosedOpenness = closedBrushOpacity;
                this.lastTransitionOpenness = transitionBrushOpacity;
                this.lastOpenOpenness = openBrushOpacity;
            }
        }

        private static bool BrushChanged(double newBrush, double oldBrush)
        {
            // Compares two opacities; a difference of 0.002 or less counts as unchanged, so tiny
            // jitter does not cause redraws.
            return Math.Abs(newBrush - oldBrush) > 0.002;
        }
    }
}
