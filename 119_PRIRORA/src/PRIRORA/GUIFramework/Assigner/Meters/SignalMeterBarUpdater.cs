/*
 * Turns a metered signal level into pixel heights for a meter bar and its peak-hold line, plus an
 * overload flag, and passes each to its handler only when it changes. Height, display type,
 * non-null bar info, ReinitialiseMeter and RefreshAndUpdate all end in CheckUpdate, which runs the
 * bar, peak and overload steps in that order. Only the bar step can be throttled: with lazy update
 * on, small moves are held back and sent later, while peak and overload changes go out at once. If
 * a handler is unset, values are still tracked but not sent.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System;
    using System.Diagnostics;

    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.Severity;

    public class SignalMeterBarUpdater
    {
        /// <summary>
        /// Smallest change, in pixels, that makes a new bar or peak height count as different; both
        /// heights are whole numbers after Math.Ceiling, so any one-pixel move passes.
        /// </summary>
        private const double ReasonableChange = 0.1;
        public const double InitDisplayDbVal = -61;

        private static readonly SeverityTraceSource Token = new SeverityTraceSource("SignalMeterBarUpdater");

        /// <summary>
        /// Stopwatch ticks at the last bar send; ReinitialiseMeter sets it to zero, so the next
        /// held-back height is old enough to go out on the first check.
        /// </summary>
        private long lastUpdatePokeTimestamp;

        /// <summary>
        /// When true, small bar moves are throttled in UpdateMeterBarLevel instead of being sent at
        /// once.
        /// </summary>
        private bool readyForUpdateRequested;

        /// <summary>
        /// Counts bar changes held back since the last send; a non-zero count lets IsUpdate send
        /// once the throttling wait has passed.
        /// </summary>
        private int skippingDueToThrottling;
        private bool isUpdateDue;
        private double memLastDisplayedHeightProp;
        private double lastDisplayedHeight;
        private double lastDisplayedPeakHeightFrac;
        private bool lastDisplayedOverloads;
        private IHandlesMeterBarUpdates handlesMeterBarUpdates;
        private IHandlesMeterPeakHoldUpdates handlesMeterPeakHoldUpdates;
        private readonly MeteredSignalLevel meteredLevel = new MeteredSignalLevel(InitDisplayDbVal);
        private IHandlesMeterOverloadUpdates handlesMeterOverloadUpdates;
        private double maxSignalDisplayHeight;
        private bool displayPeak = true;
        private bool displayOverload = true;

        /// <summary>
        /// Stopwatch.Frequency is ticks per second, so this is 0.2 seconds in ticks.
        /// </summary>
        private static double ThrottlingWait => Stopwatch.Frequency * 0.2;

        public SignalMeterBarUpdater(MeterDisplayType type)
        {
            this.meteredLevel.SetMeterDisplayType(type);
        }

        public void SetMeterBarUpdateHandler(IHandlesMeterBarUpdates handler)
        {
            this.handlesMeterBarUpdates = handler;
        }

        public void SetPeakHoldUpdateHandler(IHandlesMeterPeakHoldUpdates handler)
        {
            this.handlesMeterPeakHoldUpdates = handler;
        }

        public void SetOverloadUpdateHandler(IHandlesMeterOverloadUpdates handler)
        {
            this.handlesMeterOverloadUpdates = handler;
        }

        /// <summary>
        /// True when a send was forced, or when a change is held back and the throttling wait has
        /// passed since the last send; the bar step checks this every time, so a held height still
        /// goes out on a later call that brings no new change.
        /// </summary>
        private bool IsUpdate()
        {
            return this.isUpdateDue ||
                   this.skippingDueToThrottling > 0 && (double)this.TimeSinceLastSend > ThrottlingWait;
        }

        private double TimeSinceLastSend => Stopwatch.GetTimestamp() - this.lastUpdatePokeTimestamp;

        private double MaxSignalDisplayHeight
        {
            get
            {
                return this.maxSignalDisplayHeight;
            }
            set
            {
                this.maxSignalDisplayHeight = value;
            }
        }

        public void SetDisplayPeak(bool displayPeak)
        {
            this.displayPeak = displayPeak;
        }

        public void SetDisplayOverload(bool displayOverload)
        {
            this.displayOverload = displayOverload;
        }

        public void SetMaxSignalDisplayHeight(double maxDisplayHeight)
        {
            this.MaxSignalDisplayHeight = maxDisplayHeight;

            this.CheckUpdate();
        }

        public void SetMeterBarInfo(SingleMeterBarInfo meterBarInfo)
        {
            try
            {
                // A null info is stored and the meter is left as it is; any exception is logged as
                // an error and rethrown.
                this.meteredLevel.MeterInfo = meterBarInfo;

                if (this.meteredLevel.MeterInfo == null)
                {
                    return;
                }

                this.ReinitialiseMeter();
            }
            catch (Exception ex)
            {
                Token.TraceEvent(TraceEventType.Error, 0, $"SetMeterBarInfo threw {ex}");

                throw;
            }
        }

        public void SetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            this.meteredLevel.SetMeterDisplayType(meterDisplayType);

            this.CheckUpdate();
        }

        public void ReinitialiseMeter()
        {
            this.lastUpdatePokeTimestamp = 0;
            this.meteredLevel.Reset();

            this.CheckUpdate();
        }

        public void RefreshAndUpdate()
        {
            this.meteredLevel.Refresh();

            this.CheckUpdate();
        }

        public void SetLazyUpdate(bool newState)
        {
            this.readyForUpdateRequested = newState;
        }

        private void CheckUpdate()
        {
            this.UpdateMeterBarLevel();
            this.UpdatePeakHoldBarLevel();
            this.SignalOverload();
        }

        /// <summary>
        /// With lazy update on, a pixel change is sent at once only if the fill proportion jumped
        /// by more than 0.05 since the previous read, or if more than four changes are already
        /// held. For example, on a 200-pixel bar, six reads in a row that each move the proportion
        /// by 0.02 hold the first five and force the sixth, unless 0.2 seconds pass first.
        /// </summary>
        private void UpdateMeterBarLevel()
        {
            double memLastDisplayedHeightProp = this.memLastDisplayedHeightProp;
            this.memLastDisplayedHeightProp = this.meteredLevel.SignalMeterFillProportion;
            double num1 = this.DesiredSignalFillHeightPixels();
            if (Math.Abs(num1 - this.lastDisplayedHeight) > ReasonableChange)
            {
                this.lastDisplayedHeight = num1;
                if (this.readyForUpdateRequested)
                {
                    if (this.skippingDueToThrottling > 4 ||
                        (Math.Abs(memLastDisplayedHeightProp - this.memLastDisplayedHeightProp) > 0.05))
                    {
                        this.skippingDueToThrottling = 0;
                        this.isUpdateDue = true;
                    }

                    // This also runs after a forced send and leaves the count at one, until the
                    // send below sets it back to zero.
                    ++this.skippingDueToThrottling;
                }
                else
                {
                    this.isUpdateDue = true;
                }
            }

            if (this.IsUpdate())
            {
                this.handlesMeterBarUpdates?.UpdateMeterBarLevel(this.lastDisplayedHeight);

                this.lastUpdatePokeTimestamp = Stopwatch.GetTimestamp();
                this.skippingDueToThrottling = 0;
                this.isUpdateDue = false;
            }
        }

        /// <summary>
        /// Scales the fill proportion by the bar height, keeps the result between 0 and height
        /// minus one, and rounds up; on a 100-pixel bar, 1.0 gives 99 and 0.333 gives 34.
        /// </summary>
        private double DesiredSignalFillHeightPixels()
        {
            double displayHeightPixels = this.memLastDisplayedHeightProp * this.MaxSignalDisplayHeight;

            if (displayHeightPixels > this.MaxSignalDisplayHeight - 1)
            {
                displayHeightPixels = this.MaxSignalDisplayHeight - 1;
            }

            if (displayHeightPixels < 0)
            {
                displayHeightPixels = 0;
            }

            return Math.Ceiling(displayHeightPixels);
        }

        private void UpdatePeakHoldBarLevel()
        {
            // With peaks off, nothing is sent and the last sent peak is kept, so after peaks are
            // turned back on a send happens only once the height differs from it.
            if (!this.displayPeak)
            {
                return;
            }

            // Unlike the bar, the peak is not capped at height minus one and is never throttled,
            // and it never falls below one pixel.
            double num1 = Math.Ceiling(this.meteredLevel.PeakMeterFillProportion * this.MaxSignalDisplayHeight);

            if (num1 < 1)
            {
                num1 = 1;
            }

            if (Math.Abs(num1 - this.lastDisplayedPeakHeightFrac) > ReasonableChange)
            {
                this.handlesMeterPeakHoldUpdates?.UpdatePeakHoldLevel(num1);

                this.lastDisplayedPeakHeightFrac = num1;
            }
        }

        private void SignalOverload()
        {
            // The handler hears only transitions, so switching the overload display off during an
            // overload sends false on the next check.
            bool flag = this.meteredLevel.IsOverloaded && this.displayOverload;
            if (this.lastDisplayedOverloads == flag)
            {
                return;
            }

            this.lastDisplayedOverloads = flag;
            this.handlesMeterOverloadUpdates?.UpdateOverloadState(this.lastDisplayedOverloads);
        }
    }
}
