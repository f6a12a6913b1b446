using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

using PRIRORA.Blacklight.Bridge;
using PRIRORA.DualDomainRouting;

namespace LiveAudioServer
{
    [Flags]
    public enum ComponentStreamMemoryResolver
    {
        None = 0,
        Active = 1,
        Enabled = 2,
        HasChildPrivileges = 4,
    }

    public class TemplateLoaderMemoryResolver : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LiveAudioServer.TemplateLoaderMemoryResolver", SourceLevels.Information);

        /// <summary>
        /// Bottom of blacklight virtual tie line range
        /// </summary>
        private const ushort MinimumVtlCount = 0;

        /// <summary>
        /// Abbreviated name of blacklight virtual tie line count
        /// </summary>
        private static readonly string[] FunctionNames = new string[] { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

        /// <summary>
        /// Quickly access the maximum permitted Blacklight Bridge Vtls
        /// </summary>
        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter;

        /// <summary>
        /// Quickly access the highest Blacklight Bridge Vtl routed
        /// </summary>
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter;

        /// <summary>
        /// The minimum Count associated with this generic function value.  
        /// </summary>
        private uint minimumCount;

        /// <summary>
        /// The maximum Count associated with this generic function value.  
        /// </summary>
        private uint maximumCount;

        /// <summary>
        /// Raised when the count is changed.  
        /// </summary>
        private EventHandler countChanged;

        /// <summary>
        /// Initializes a new instance of the TemplateLoaderMemoryResolver class
        /// </summary>
        public TemplateLoaderMemoryResolver(int portNumber, SignalFlows signalFlow, BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter,
            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter)
            : base(new RealValueEventArgs(), MinimumVtlCount, (double)maxPermittedVtlsReporter.MaximumVtls,
            double.NaN, double.NaN)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Creating function for blacklight port {0} with VTL count min {1} and max {2}",
                portNumber, MinimumVtlCount, maxPermittedVtlsReporter.MaximumVtls));
            // establish dependent fields
            this.maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            this.highestRoutedVtlNumberReporter = highestRoutedVtlNumberReporter;
            // initialize data-driven fields
            minimumCount = MinimumVtlCount;
            // Matches the maximum passed to the base constructor, so the first UpdateRange only
            // needs to compare against the reporters.
            maximumCount = maxPermittedVtlsReporter.MaximumVtls;

            FunctionId functionId = CreateFunctionId(portNumber, signalFlow);
            // Shown as a pair with no units suffix. The value is not linked with other ports, and
            // it is stored per port in the show file.
            SetFunctions(new KnobGenericAssignerFunction(
                functionId,
                DisplayAs.Pair,
                FunctionNames,
                this,
                /* linkWithOtherPorts = */ false,
                ScaleType.Linear,
                Double.NaN,
                Double.NaN,
                /* decimalPlaces = */ 1.0,
                DisplayUnits.Unitless, // we currently don't specify the units because the display is a pair, and we don't want to have a suffix
                KnobGenericAssignerFunction.LinkBehaviour.LinkScaleAndValue),
            // Storage: Show file
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Ports),
            // Grouping: No grouping
            new NoGenericGrouping(this));

            // Subscriptions are never removed here, so the reporters keep this instance alive for
            // as long as they live.
            this.maxPermittedVtlsReporter.MaximumVtlsChanged += MaximumVtlsChanged;
            this.highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtlChanged += HighestRoutedVtlNumberChanged;

            // Forced so the grouped range is applied once even when the highest routed line is 0
            // and the maximum is unchanged, since those already match the fields set above.
            UpdateRange(true);
        }

        /// <summary>
        /// Gets the Blacklight port number associated with this generic control
        /// </summary>
        public int BlacklightPortNumber
        {
            get
            {
                return GenericAssignerFunction.Regular;
            }
        }

        /// <summary>
        /// Raised whenever the blacklight bridge virtual tie line count changes
        /// </summary>
        public event EventHandler CountChanged
        {
            add
            {
                EventHandler current = this.countChanged;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
                    // Lock-free add: retry until no other thread has swapped the delegate between
                    // the read and the exchange, so concurrent subscriptions are never lost.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.countChanged, combined, expected);
                } while ((object)current != (object)expected);
            }
            remove
            {
                EventHandler current = this.countChanged;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(expected, value);
                    // Same retry loop as add; removing a handler that was never added leaves the
                    // list unchanged, and the loop still ends after one exchange.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.countChanged, combined, expected);
                } while ((object)current != (object)expected);
            }
        }

        ushort IProvidesVirtualTieLineCount.Count
        {
            get
            {
                // Narrowing cast: the range is taken from ushort and uint reporter values, and a
                // current value above 65535 would wrap.
                return (ushort)CurrentIntValue;
            }
        }

        /// <summary>
        /// Raises the CountChanged event.
        /// </summary>
        protected void OnCountChanged()
        {
            // Copy to a local first so a handler removed on another thread between the null check
            // and the call cannot cause a null dereference.
            EventHandler handler = countChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the generic function has changed.  This function is used for
        /// any tasks that need to be performed when the hardware is changed or show is
        /// loaded.
        /// </summary>
        protected override void UpdateHardware()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateHardware received for port {0}", BlacklightPortNumber));
            // Listeners hear of every hardware update or show load, even when the count itself is
            // unchanged.
            OnCountChanged();
        }

        /// <summary>
        /// Minimally sets the generic assigner function range
        /// </summary>
        /// <param name="forceUpdate">Used to force the update of the minimumCount and maximumCount</param>
        private void UpdateRange(bool forceUpdate)
        {
            // read current state
            ushort highestRoutedVtl = highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtl.GetValueOrDefault();
            // A missing highest routed value reads as 0, which drops the lower bound back to the
            // bottom of the range.
            uint maximumVtls = maxPermittedVtlsReporter.MaximumVtls;

            // update flag
            bool changed = false;

            // update specific values
            if (minimumCount != highestRoutedVtl)
            {
                // The lower bound follows the highest routed line, so the count cannot be set
                // below a line in use. For example, with line 12 routed and a maximum of 32, the
                // knob range is 12 to 32.
                minimumCount = highestRoutedVtl;
                changed = true;
            }

            if (maximumCount != maximumVtls)
            {
                maximumCount = maximumVtls;
                changed = true;
            }

            // Skip resetting the range when neither bound moved, so repeat notifications from the
            // reporters do no extra work.
            if (!forceUpdate && !changed)
            { // no update necessary.
                return;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Setting grouped min max for VTL to {0} and {1} (value: {2}).", minimumCount, maximumCount, CurrentIntValue));
            // No check keeps the minimum at or below the maximum; if the highest routed line is
            // above the permitted maximum, both are passed through unchanged.
            SetGroupedMinMax(minimumCount, maximumCount);
        }

        /// <summary>
        /// Obtains a FunctionId based on information available at construction.
        /// </summary>
        /// <param name="portNumber">Blacklight port number.</param>
        /// <param name="signalFlow">Signal Flow.</param>
        /// <returns></returns>
        private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlow)
        {
            // Bit 0 of the signal flow alone picks the storage name: odd values give
            // "OutputBlacklightBridgeVirtualTieLineCount", even values
            // "InputBlacklightBridgeVirtualTieLineCount". This name, with the port number,
            // identifies the stored value, so changing it stops earlier show files from matching.
            string persistantStorage = ((((int)signalFlow & 1) == 1) ? "Output" : "Input")
                + "BlacklightBridgeVirtualTieLineCount";

            return new FunctionId(persistantStorage, (AssignerRegularity)42, portNumber, 0);
        }

        /// <summary>
        /// Handles when the maximum permitted VTL count changes
        /// </summary>
        private void MaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateRange(false);
        }

        /// <summary>
        /// Handles when the highest routed VTL changes
        /// </summary>
        private void HighestRoutedVtlNumberChanged(object sender, EventArgs e)
        {
            UpdateRange(false);
        }
    }
}
