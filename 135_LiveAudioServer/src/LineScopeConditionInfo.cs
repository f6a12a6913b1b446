/*
 * Exposes one Blacklight port's virtual tie line count as an integer rotary-knob assigner
 * function. Two reporters set its allowed range. The highest routed VTL number, or 0 when none is
 * routed, becomes the minimum, and the maximum permitted VTL count becomes the maximum. The
 * constructor subscribes to both reporters and forces an initial range push. Each later report
 * pushes a new range only if one of the bounds has changed. When the base class requests a
 * hardware update, the function raises CountChanged, and listeners then read the current value
 * through Count.
 */
namespace LiveAudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System;
    using System.Diagnostics;
    using PRIRORA.DualDomainRouting.Reporting;

    public class LineScopeConditionInfo : IntRealGenericFunction,
        IProvidesBlacklightBridgeVirtualTieLineCount,
        IProvidesVirtualTieLineCount
    {
        #region Private Fields

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("LiveAudioServer.LineScopeConditionInfo", SourceLevels.Information);

        /// <summary>
        /// Passed to the knob as its scopeRegularity names.
        /// </summary>
        private static readonly string[] functionNames =
        {
            "BVC",
            "BLIIB VTL count",
            "Blacklight II Bridge Virtual Tie Lines Count"
        };

        /// <summary>
        /// Serves as the empty minimum, as the trace event id and as the last FunctionId component.
        /// </summary>
        private const ushort ZeroCount = 0;

        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedDriversReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedIndexReporter;

        /// <summary>
        /// Holds the last range sent to SetGroupedMinMax. SetMinimumMaximum compares new readings
        /// against it to skip unchanged pushes.
        /// </summary>
        private uint maximumVtls;
        private uint minimumVtls;

        /// <summary>
        /// Backing delegate for CountChanged, replaced atomically by the accessors.
        /// </summary>
        private EventHandler countChanged;

        #endregion Private Fields

        #region Public Constructors

        public LineScopeConditionInfo(
            int blacklightPort,
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter,
            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedIndexReporter)
            : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN)
        {
            TraceSource.TraceEvent(
                TraceEventType.Verbose,
                (int)ZeroCount,
                string.Format(
                    "Creating function for blacklight port {0} with VTL count min {1} and max {2}",
                    blacklightPort,
                    ZeroCount,
                    maxPermittedVtlsReporter.MaximumVtls));

            this.maxPermittedDriversReporter = maxPermittedVtlsReporter;
            this.highestRoutedIndexReporter = highestRoutedIndexReporter;

            minimumVtls = ZeroCount;
            maximumVtls = maxPermittedVtlsReporter.MaximumVtls;

            FunctionId functionId = BuildFunctionId(blacklightPort);
            SetFunctions(
                new KnobGenericAssignerFunction(
                    assignerFunctionId: functionId,
                    displayAs: DisplayAs.RotaryKnob,
                    scopeRegularity: functionNames,
                    realGenericFunction: this,
                    defaultValueSent: false,
                    scaleType: ScaleType.Linear,
                    minimumValue: double.NaN,
                    maximumValue: double.NaN,
                    incrementStep: 1.0,
                    displayUnits: DisplayUnits.Count,
                    linkBehaviour: KnobGenericAssignerFunction.LinkBehaviour.LinkAllValues),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            // Subscribing before the forced update means a change reported before that call is
            // still read by it, and any change after it arrives through the handler.
            maxPermittedVtlsReporter.MaximumVtlsChanged += ReportVtlInformationChangedHandler;
            highestRoutedIndexReporter.NumberOfHighestRoutedBlacklightBridgeVtlChanged += ReportVtlInformationChangedHandler;
            // Forced, so the grouped range is applied once even though the cached bounds already
            // equal the reporter's maximum and zero.
            SetMinimumMaximum(true);
        }

        #endregion Public Constructors

        #region Public Properties

        public int BlacklightPortNumber
        {
            // Reads the port back from the assigner function instead of storing it. This requires
            // GenericAssignerFunction to be an AssignableFunction, or the cast throws.
            get { return ((AssignableFunction)GenericAssignerFunction).Regular; }
        }

        ushort IProvidesVirtualTieLineCount.Count
        {
            // The ushort cast runs in an unchecked context by default, so it keeps only the low 16
            // bits of the value.
            get { return (ushort)base.CurrentIntValue; }
        }

        #endregion Public Properties

        #region Public Events

        public event EventHandler CountChanged
        {
            // Compare-and-swap loop: the combined delegate is stored only if countChanged still
            // holds the delegate it was built from. Otherwise it retries with the newer value, so
            // concurrent subscribers are not lost.
            add
            {
                EventHandler prev;
                EventHandler curr = countChanged;
                do
                {
                    prev = curr;
                    EventHandler comb = (EventHandler)Delegate.Combine(prev, value);
                    curr = System.Threading.Interlocked.CompareExchange(ref countChanged, comb, prev);
                } while (curr != prev);
            }
            remove
            {
                EventHandler prev;
                EventHandler curr = countChanged;
                do
                {
                    prev = curr;
                    EventHandler comb = (EventHandler)Delegate.Remove(prev, value);
                    curr = System.Threading.Interlocked.CompareExchange(ref countChanged, comb, prev);
                } while (curr != prev);
            }
        }

        #endregion Public Events

        #region Protected Methods

        protected void OnCountChanged()
        {
            // Reads the field once, and does nothing when there are no subscribers.
            countChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes nothing itself; it only notifies CountChanged listeners that the count may have
        /// changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            TraceSource.TraceEvent(
                TraceEventType.Verbose,
                (int)ZeroCount,
                string.Format("UpdateHardware received for port {0}", BlacklightPortNumber));

            OnCountChanged();
        }

        #endregion Protected Methods

        #region Private Methods

        private void SetMinimumMaximum(bool forceUpdate)
        {
            uint highestRoutedIndex;
            uint maxPermittedVtls;
            bool shouldUpdate = false;

            {
                ushort? highestRoutedVtl = highestRoutedIndexReporter.NumberOfHighestRoutedBlacklightBridgeVtl;
                // No routed VTL gives a minimum of 0. For example, a highest routed VTL of 5 and a
                // maximum of 16 give a range of 5 to 16.
                highestRoutedIndex = highestRoutedVtl ?? ZeroCount;
            }
            maxPermittedVtls = maxPermittedDriversReporter.MaximumVtls;

            if (minimumVtls != highestRoutedIndex)
            {
                minimumVtls = highestRoutedIndex;
                shouldUpdate = true;
            }

            if (maximumVtls != maxPermittedVtls)
            {
                maximumVtls = maxPermittedVtls;
                shouldUpdate = true;
            }

            // A non-forced call with both bounds unchanged sends nothing, so repeated reporter
            // events cause no redundant updates.
            if (!forceUpdate && !shouldUpdate)
            {
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, (int)ZeroCount, string.Format("Setting grouped min max for VTL to {0} and {1} (value: {2}).", minimumVtls, maximumVtls, base.CurrentIntValue));
            SetGroupedMinMax(minimumVtls, maximumVtls);
        }

        private static FunctionId BuildFunctionId(int blacklightPort)
        {
            // The port number is the slot index, so each port gets a distinct function id.
            return new FunctionId("BlacklightBridgeVirtualTieLineCount", AssignerRegularity.AssignerSlotName_BlacklightPort, blacklightPort, ZeroCount);
        }

        private void ReportVtlInformationChangedHandler(object sender, EventArgs e)
        {
            // Both reporters share this handler, and it never forces an update.
            SetMinimumMaximum(false);
        }

        #endregion Private Methods
    }
}
