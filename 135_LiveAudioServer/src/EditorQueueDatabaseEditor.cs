/*
 * An integer function for one port and direction whose value is a virtual tie line count. Its
 * lower grouped bound is the highest routed VTL number and its upper bound is the maximum
 * permitted VTL count. The constructor builds a knob assigner function with showfile storage and
 * no grouping, then subscribes to both reporters, forces an initial range update and listens to
 * the port's mode control. Each reporter event re-reads both values and resets the range only when
 * one has changed. A port mode display change sets the value back to zero. UpdateHardware raises
 * CountChanged, and listeners can read the value through IProvidesVirtualTieLineCount.Count.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
    public class EditorQueueDatabaseEditor : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
    {
        /// <summary>
        /// Lowest VTL count, used as the base range minimum and as the value set after a port mode
        /// change.
        /// </summary>
        const ushort                       minValue = 0;
        readonly BlacklightBridgeMaxPermittedVtlsReporter  maxPermittedVtlsReporter;
        readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedBlacklightBridgeVtlReporter;
        /// <summary>
        /// Last maximum permitted VTL count seen; it becomes the upper grouped bound.
        /// </summary>
        uint maxValue;
        /// <summary>
        /// Last highest routed VTL number seen, used as the lower grouped bound so the count cannot
        /// drop below a VTL that is still routed.
        /// </summary>
        uint oldMaxValue;
        
        static readonly        SeverityTraceSource trace = new SeverityTraceSource(typeof(EditorQueueDatabaseEditor).ToString(), SourceLevels.Information);
        static readonly string[] keywordsEnabled = {"BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count"};   

        public EditorQueueDatabaseEditor(int blacklightPortNumber, SignalFlows signalFlows, BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedBlacklightBridgeVtlReporter) 
            : base(new RealValueEventArgs(), minValue, maxPermittedVtlsReporter.MaximumVtls, Double.NaN, Double.NaN)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, $"Creating function for blacklight port {blacklightPortNumber} with VTL count min {minValue} and max {maxPermittedVtlsReporter.MaximumVtls}");
            this.maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            this.highestRoutedBlacklightBridgeVtlReporter = highestRoutedBlacklightBridgeVtlReporter;
            // Starts at zero, so the forced update below compares against zero.
            this.oldMaxValue = minValue;
            this.maxValue = maxPermittedVtlsReporter.MaximumVtls;

            // The id depends on direction and port, so the Output and Input functions for one port
            // are told apart.
            FunctionId functionId = GetIdForDirection(blacklightPortNumber, signalFlows);
            GenericAssignerFunction genericAssignerFunction = new KnobGenericAssignerFunction(functionId, DisplayAs.LINEAR_INTEGER, keywordsEnabled, this);
            GenericStorage genericStorage = new ShowfileStorageGenericStorage(this);
            GenericGrouping genericGrouping = new NoGenericGrouping(this);
            this.SetFunctions(genericAssignerFunction, genericStorage, genericGrouping);


            this.maxPermittedVtlsReporter.MaximumVtlsChanged += this.OnMaximumVtlsChanged;
            this.highestRoutedBlacklightBridgeVtlReporter.NumberOfHighestRoutedVtlChanged += this.OnHighestRoutedVtlChanged;

            // The force flag makes SetGroupedMinMax run even when neither cached value changed, so
            // the grouped range is always set once.
            this.UpdateMaxValueAndGroupedMinMax(true);

            this.SubscribeToPortModeControl(blacklightPortNumber, signalFlows);
        }

        public int BlacklightPortNumber
        {
            // The port number is read back from the assigner function's regular, which
            // GetIdForDirection set from the constructor argument.
            get { return this.GenericAssignerFunction.Regular; }
        }

        ushort IProvidesVirtualTieLineCount.Count
        {
            // The current integer value, narrowed to ushort.
            get { return (ushort) this.CurrentIntValue; }
        }

        public event EventHandler CountChanged;

        protected void RaiseCountChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler temp = this.CountChanged;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// No device is written here; a value change is passed on only as the CountChanged event.
        /// </summary>
        protected override void UpdateHardware()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateHardware received for port {0}", this.BlacklightPortNumber);

            this.RaiseCountChanged();
        }

        void SubscribeToPortModeControl(int blacklightPortNumber, SignalFlows signalFlows)
        {
            // The control's name joins the direction's text with a fixed suffix, and it is then
            // assigned by name to the port's ConfiguredBlacklightPortMode function, so its
            // DisplayChanged fires when that mode's display changes.
            AutoEventAssignerControl controlProvidingValue = new AutoEventAssignerControl(signalFlows + "VtlGenFuncBlacklightPortModeControl", AssignerRegularity.MADI_SYSTEMLET, blacklightPortNumber);
            controlProvidingValue.DisplayChanged += this.OnPortModeDisplayChanged;
            Assigner.TheAssigner.AssignByName(controlProvidingValue, "ConfiguredBlacklightPortMode", AssignerRegularity.MADI_SYSTEMLET, blacklightPortNumber, 0, AssignerFunctionLocation.CONTEXT_ROOT);
        }

        void UpdateMaxValueAndGroupedMinMax(bool force)
        {
            // A null highest routed VTL counts as zero. For example, a highest routed VTL of 12
            // and a maximum of 64 give a grouped range of 12 to 64.
            ushort highestRoutedBlacklightBridgeVtl = this.highestRoutedBlacklightBridgeVtlReporter.NumberOfHighestRoutedVtl ?? 0;
            uint maxPermittedVtls = this.maxPermittedVtlsReporter.MaximumVtls;

            bool updateNeeded = false;
            if (this.oldMaxValue != highestRoutedBlacklightBridgeVtl)
            {
                this.oldMaxValue = highestRoutedBlacklightBridgeVtl;
                updateNeeded = true;
            }

            if (this.maxValue != maxPermittedVtls)
            {
                this.maxValue = maxPermittedVtls;
                updateNeeded = true;
            }

            // Events where neither value changed leave the range untouched, unless the update is
            // forced.
            if (force || updateNeeded)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, $"Setting grouped min max for VTL to {this.oldMaxValue} and {this.maxValue} (value: {this.CurrentIntValue}).");
                this.SetGroupedMinMax(this.oldMaxValue, this.maxValue, null, null); 
            }
        }

        static FunctionId GetIdForDirection(int blacklightPortNumber, SignalFlows signalFlows)
        {
            // Any flags value with the Output bit set gives the Output id; every other value,
            // including Input, gives "InputBlacklightBridgeVirtualTieLineCount".
            return new FunctionId(((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount", AssignerRegularity.MADI_SYSTEMLET, blacklightPortNumber);
        }

        void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            this.UpdateMaxValueAndGroupedMinMax(false);
        }

        void OnHighestRoutedVtlChanged(object sender, EventArgs e)
        {
            this.UpdateMaxValueAndGroupedMinMax(false);
        }

        void OnPortModeDisplayChanged(object sender, EventArgs e)
        {
            // Only mode enum events reset the count; any mode display change sets the value to
            // minValue, which is zero.
            if (e is EnumValueEventArgs<BlacklightPortMode>)
            {
                RealValueEventArgs minvalue = new RealValueEventArgs(minValue);
                this.SetValue(minvalue);
            }
        }
    }
}
