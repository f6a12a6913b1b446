/*
 * Turns encoder steps into real values and tracks incoming real values on the same control.
 * Prepare builds a law from the RealPrepareEventArgs, and Display uses it to turn each shown value
 * into a control position, so an idle encoder resumes from what is shown. PrintWindow, holding
 * encoderGate, ignores movement until three detents in one direction, then moves the position by
 * each step times TravelMultiplier and sends the mapped value. A timer disengages the encoder
 * filterCount (500) ms after the last step. Touch state, optional invokers and display settings
 * are forwarded alongside.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.DisplayUtils.Laws;
    using PRIRORA.NetworkTypes;
    using System;
	using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.UtilsLib;
    #endregion

    public class QueueServiceServerLayout : TreeNodeFactoryServerLayout, DirectoryConverterServerLayout
    {
        #region constructors
        /// <summary>
        /// A single optional invoker is wrapped in a one-element array, or null is passed, so both
        /// constructors share one path.
        /// </summary>
        public QueueServiceServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName, LineLoaderServerLayout filterInitialized, FunctionInvokerServerLayout timerInstance = null)
            : this(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance == null ? null : new FunctionInvokerServerLayout[] { timerInstance })
        { }

        public QueueServiceServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName, LineLoaderServerLayout filterInitialized, IEnumerable<FunctionInvokerServerLayout> timerInstance)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            if (filterInitialized != null)
            {
                // Without a LineLoaderServerLayout there is no rootUrl, and AttachAddin and
                // SortOptions then do nothing.
                this.rootUrl = new DialogSettingsServerLayout(filterInitialized, DialogSettingsServerLayout.WindowSettingsServerLayout.nextPropStore);
            }

            // Created with an infinite due time, so the timer stays idle until SortDisk arms it.
            this.activePropStore = new Timer(this.SaveContext);
            // ToArray takes a copy, so later changes to the caller's sequence do not change which
            // invokers are called.
            this.firstPropStore = timerInstance == null ? null : timerInstance.ToArray();

            this.optionsID = new ValueDisplayStringGenerator(this);
        }

        ~QueueServiceServerLayout()
        {
            if (this.activePropStore != null)
            {
                this.activePropStore.Dispose();
                this.activePropStore = null;
            }
        }
        #endregion
        protected static PRIRORA.Severity.SeverityTraceSource colorLength = new PRIRORA.Severity.SeverityTraceSource("EncoderPositionAssignerControl", true);

        #region private utilities
        protected void AttachAddin(PrepareEventArgs nextPropStore)
        {
            if (this.rootUrl != null)
            {
                this.rootUrl.EditStream(nextPropStore);
            }
        }

        protected void SortOptions(ValueEventArgs nextPropStore)
        {
            if (this.rootUrl != null)
            {
                this.rootUrl.AttachToolbox(nextPropStore);
            }
        }
        #endregion

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
            PrepareEventArgs event1 = new PrepareEventArgs();
            event1.InputValid = InputValidity.Real;
            // The display output is marked invalid whenever the incoming input is invalid.
            // StreamResolverServerLayout reads this through rootContainer to decide whether to
            // hide its line.
            event1.OutputValid = e.InputValid == InputValidity.Invalid ? OutputValidity.Invalid : OutputValidity.Real;

            event1.DisplayAs = PRIRORA.NetworkTypes.DisplayAs.Integer;

            event1.BaseColour = e.BaseColour;

            this.rootContainer = event1;
            this.AttachAddin(event1);
            this.SortOptions(windowCollection);

            // Preparing ends any engagement in progress, so a new assignment starts again from the
            // three-detent threshold.
            this.IncreaseTeltanex();

            this.@lock = null;
            RealPrepareEventArgs eventR = e as RealPrepareEventArgs;
            if (eventR != null)
            {
                // A new clone is taken only when eventR does not equal the stored one, so Display
                // hands invokers a copy held by this control.
                if (!eventR.Equals(this.outputToken))
                {
                    this.outputToken = (RealPrepareEventArgs)eventR.Clone();
                }
                // The law is built with userDataCollection (96), the same bound that clamps
                // lockInstance in PrintWindow. TravelMin becomes the fallback value and
                // TravelMultiplier the size of one detent.
                this.containerLength = LawBuilder.MakeMeALaw(eventR, userDataCollection, 0d, 0.25, false, null);
                this.valuesMap = eventR.TravelMin;
                this.childCancel = eventR.TravelMultiplier;
            }
            else
            {
                // Without real prepare data, PublishMenuItem falls back to valuesMap, Display no
                // longer updates activeWrapper, and invokers are not called from Display.
                this.containerLength = null;
                this.outputToken = null;
            }

            if (e != null && this.firstPropStore != null)
            {
                foreach (FunctionInvokerServerLayout timer in this.firstPropStore)
                {
                    Singleton<AssistantServerLayout>.Instance.ExitProcess(timer, e);
                }
            }
        }
        private static readonly PRIRORA.NetworkTypes.LedValueEventArgs windowCollection = LedValueEventArgs.On;
        const double categoryAvailable = 0d;
        const double userDataCollection = 96d;
        const int filterCount = 500;
        const int lineDisposed = 3;
        const double activeUri = 8d;

        public override void PrintWindow(int nextPropStore)
        {
            lock (this.encoderGate)
            {
                // While the encoder is idle, its position is resynchronised to the last shown
                // value, so the first turn starts from what is displayed rather than from where
                // turning last stopped.
                if (!this.queryID)
                {
                    this.lockInstance = this.activeWrapper;
                }

                if (!this.captionMap)
                {
                    // Steps in the same direction add up; a reversal or a zero step restarts the
                    // count from this step. Example: a count of -2 followed by a step of +1
                    // becomes 1, not -1.
                    if ((this.pathCache <= 0 && nextPropStore < 0) || (this.pathCache >= 0 && nextPropStore > 0))
                    {
                        this.pathCache += nextPropStore;
                    }
                    else
                    {
                        this.pathCache = nextPropStore;
                    }

                    int absCount = Math.Abs(this.pathCache);
                    if (absCount >= 3)
                    {
                        this.captionMap = true;
                        // Only the surplus past three detents passes through. With a count of 2 and a
                        // step of +2, the count reaches 4 and the step becomes 4 - 3 = 1.
                        nextPropStore = this.pathCache < 0 ? 3 - absCount : absCount - 3;
                        this.pathCache = 0;
                    }
                }

                if (this.captionMap && nextPropStore != 0)
                {
                    // In fine mode, set through HideAspect, each detent moves an eighth as far.
                    // Example: with TravelMultiplier 2, a step of 3 moves 0.75 instead of 6.
                    double multiplier = this.messageHeader ? this.childCancel / 8 : this.childCancel;
                    this.lockInstance += (double)nextPropStore * multiplier;

                    // The position is clamped to 0..96 before mapping, so turning past an end
                    // sends the end value again.
                    if (this.lockInstance < 0) this.lockInstance = 0;
                    else if (this.lockInstance > userDataCollection) this.lockInstance = userDataCollection;

                    base.Send(new RealValueEventArgs(this.PublishMenuItem(this.lockInstance)));
                }

                // Every call, including steps below the threshold, restarts the 500 ms timeout.
                this.SortDisk();
            }
        }

        public void FormatForm(bool nextPropStore)
        {
            this.currentCategory = nextPropStore;
            // The touch state is kept so that ProcessDisconnection can release it and invokers
            // receive it with each value.
            base.Send(this.currentCategory ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);
        }

        public void HideAspect(int nextPropStore)
        {
            this.messageHeader = !(nextPropStore == 0);
        }

        #region overrides
        public override void Display(ValueEventArgs e)
        {
            RealValueEventArgs realValue = e as RealValueEventArgs;
            if (realValue == null)
            {
                // LED values do not move the encoder; they are only forwarded to the optional
                // display settings.
                if (e is LedValueEventArgs)
                {
                    colorLength.TraceEvent(TraceEventType.Warning, 0, "EncoderPositionAssignerControl displaying {0} on LED. Should only receive Real values", e.GetType());
                    this.SortOptions(e);
                }
                else
                {
                    colorLength.TraceEvent(TraceEventType.Error, 0, "EncoderPositionAssignerControl received unsupported type {0} to display.", e.GetType());
                }

                return;
            }

            this.@lock = realValue;

            if (this.containerLength != null)
            {
                // activeWrapper holds the control position for the shown value, and PrintWindow
                // reads it when the encoder is idle.
                this.activeWrapper = this.containerLength.FunctionToControl(@lock.RealValue);
            }

            if (this.firstPropStore != null)
            {
                // Both fields are read into locals once, so the null check and the calls use the
                // same pair even if Prepare replaces them meanwhile.
                RealPrepareEventArgs variableEventArgs = this.outputToken;
                RealValueEventArgs keywordSet = this.@lock;

                if (variableEventArgs != null && keywordSet != null)
                {
                    foreach (FunctionInvokerServerLayout timer in this.firstPropStore)
                    {
                        Singleton<AssistantServerLayout>.Instance.DisconnectBitmap(timer, this.optionsID, keywordSet, variableEventArgs, this.currentCategory);
                    }
                }
            }
        }
        #endregion

        protected override void ProcessDisconnection()
        {
            if (this.currentCategory)
            {
                base.Send(TouchValueEventArgs.TouchOff);
            }
        }
        #endregion

        #region private utilities
        /// <summary>
        /// Maps a control position to a function value through the law. Without a law, every
        /// position yields valuesMap, which is the TravelMin from the last real Prepare, or 0
        /// before any.
        /// </summary>
        private double PublishMenuItem(double nextPropStore)
        {
            double result;

            if (this.containerLength != null)
            {
                result = this.containerLength.ControlToFunction(nextPropStore);
            }
            else
            {
                result = this.valuesMap;
            }

            return result;
        }

        private void SaveContext(object nextPropStore)
        {
            lock (this.encoderGate)
            {
                // A movement that rearmed the timer after this callback was queued keeps the
                // encoder engaged; the timer is armed again for the time that remains.
                int elapsed = unchecked(Environment.TickCount - this.lastMoveTicks);
                // The unchecked subtraction keeps elapsed correct across a wrap of
                // Environment.TickCount; a negative or stale value falls through and disengages.
                // Example: last move at 1000 and callback at 1300, so the timer is rearmed for 200
                // ms.
                if (this.queryID && elapsed >= 0 && elapsed < filterCount)
                {
                    this.activePropStore.Change(filterCount - elapsed, Timeout.Infinite);
                    return;
                }

                this.IncreaseTeltanex();
            }
        }

        /// <summary>
        /// Marks the encoder as moving and pushes the disengage timeout out to filterCount (500) ms
        /// from now.
        /// </summary>
        private void SortDisk()
        {
            this.lastMoveTicks = Environment.TickCount;
            this.activePropStore.Change(filterCount, Timeout.Infinite);
            this.queryID = true;
        }

        /// <summary>
        /// Returns the encoder to idle: disengaged, count zero, timer stopped. It is called from
        /// Prepare and from SaveContext while encoderGate is held; C# locks are re-entrant, so the
        /// nested acquire does not block.
        /// </summary>
        private void IncreaseTeltanex()
        {
            lock (this.encoderGate)
            {
                this.captionMap = false;
                this.queryID = false;
                this.pathCache = 0;
                this.activePropStore.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        #endregion

        #region data
        private readonly object encoderGate = new object();
        private double valuesMap;

        private double lockInstance;
        private double activeWrapper;
        private double childCancel;
        private System.Threading.Timer activePropStore;

        private bool queryID;
        private int lastMoveTicks;
        private int pathCache;
        private bool captionMap;
        private bool currentCategory;
        private bool messageHeader;

        private readonly FunctionInvokerServerLayout[] firstPropStore;
        private readonly PRIRORA.DisplayUtils.ValueDisplayStringGenerator optionsID;

        protected PRIRORA.NetworkTypes.PrepareEventArgs rootContainer;

        private PRIRORA.NetworkTypes.RealPrepareEventArgs outputToken;
        private PRIRORA.DisplayUtils.Laws.ILaw containerLength;

        private PRIRORA.NetworkTypes.RealValueEventArgs @lock;
        private readonly DialogSettingsServerLayout rootUrl;
        #endregion
    }
}
