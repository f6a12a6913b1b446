/*
 * Exposes one Blacklight port's virtual tie line count, for one signal flow, as an assigner knob
 * with showfile storage and no grouping. Its range follows two reporters. The lower bound is the
 * highest routed VTL number and the upper bound is the maximum permitted VTLs, and both are
 * refreshed whenever either reporter raises its change event. When the base function calls
 * UpdateHardware, CountChanged is raised so consumers can read the new Count. A change of the
 * port's configured mode resets the value to zero.
 */
namespace LiveAudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.XLightBridge.Driver;

    public class BlacklightBridgeVirtualTieLineCountFunction : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
    {
        /// <summary>
        /// Lower bound passed to the base constructor; UpdateMinMax replaces it with the highest
        /// routed VTL number during construction.
        /// </summary>
        private const ushort MinimumVtlCount = 0;
        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter;
        /// <summary>
        /// Last applied bounds; UpdateMinMax compares new reporter values against these to decide
        /// whether to push a change.
        /// </summary>
        private uint minimum;
        private uint maximum;

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "LiveAudioServer.PathAttributeDirectoryManager",
            SourceLevels.Information);

        private static readonly string[] DisplayNames = { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

        public BlacklightBridgeVirtualTieLineCountFunction(
            int portNumber,
            SignalFlows signalFlows,
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter,
            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter)
            : base(
                new RealValueEventArgs(),
                MinimumVtlCount,
                maxPermittedVtlsReporter.MaximumVtls,
                double.NaN,
                double.NaN)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"Creating function for blacklight port {portNumber} with VTL count min {MinimumVtlCount} and max {maxPermittedVtlsReporter.MaximumVtls}");

            this.maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            this.highestRoutedVtlNumberReporter = highestRoutedVtlNumberReporter;
            minimum = MinimumVtlCount;
            maximum = maxPermittedVtlsReporter.MaximumVtls;

            FunctionId functionId = CreateFunctionId(portNumber, signalFlows);
            SetFunctions(
                new KnobGenericAssignerFunction(
                    functionId,
                    DisplayAs.UnsignedInteger,
                    DisplayNames,
                    this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            this.maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            this.highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;

            // force makes SetGroupedMinMax run even when the reporter values equal the bounds just
            // set above, for example a null highest routed number (read as 0) and an unchanged
            // maximum.
            UpdateMinMax(true);
            AssignPortModeControl(portNumber, signalFlows);
        }

        public int BlacklightPortNumber => GenericAssignerFunction.Regular;

        ushort IProvidesVirtualTieLineCount.Count => (ushort)CurrentIntValue;

        public event EventHandler CountChanged;

        protected void OnCountChanged()
        {
            CountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises CountChanged; no other work is done here.
        /// </summary>
        protected override void UpdateHardware()
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"UpdateHardware received for port {BlacklightPortNumber}");
            OnCountChanged();
        }

        /// <summary>
        /// Builds a control on the same regularity and port number and binds it by name to
        /// ConfiguredBlacklightPortMode, so changes to that port's mode reach
        /// OnBlacklightPortModeChanged. The control name includes the signal flows, which gives
        /// input and output functions distinct names.
        /// </summary>
        private void AssignPortModeControl(
            int portNumber,
            SignalFlows signalFlows)
        {
            AutoEventAssignerControl blacklightPortModeControl = new AutoEventAssignerControl(
                signalFlows + "VtlGenFuncBlacklightPortModeControl",
                BlacklightPortDriver.BlacklightPortRegularity,
                portNumber,
                0);

            blacklightPortModeControl.DisplayChanged += OnBlacklightPortModeChanged;

            Assigner.TheAssigner.AssignByName(
                blacklightPortModeControl,
                "ConfiguredBlacklightPortMode",
                BlacklightPortDriver.BlacklightPortRegularity,
                portNumber,
                0);
        }

        private void UpdateMinMax(bool force)
        {
            // A null highest routed number is read as 0. Example: a highest routed VTL of 12 and a
            // maximum of 32 give a range of 12 to 32.
            ushort newMin = highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtl ?? 0;
            uint newMax = maxPermittedVtlsReporter.MaximumVtls;

            bool changed = false;

            if (minimum != newMin)
            {
                minimum = newMin;
                changed = true;
            }

            if (maximum != newMax)
            {
                maximum = newMax;
                changed = true;
            }

            // Without force, unchanged bounds skip both the trace and the SetGroupedMinMax call.
            if (!force && !changed)
            {
                return;
            }

            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"Setting grouped min max for VTL to {minimum} and {maximum} (value: {CurrentIntValue}).");
            SetGroupedMinMax(minimum, maximum, null, null);
        }

        private static FunctionId CreateFunctionId(
            int portNumber,
            SignalFlows signalFlows)
        {
            // Only the Output bit is tested, so Output or Output|Input gives
            // "OutputBlacklightBridgeVirtualTieLineCount" and any other value gives the "Input"
            // form.
            return new FunctionId(
                ((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount",
                BlacklightPortDriver.BlacklightPortRegularity,
                portNumber,
                0);
        }

        private void OnMaximumVtlsChanged(
            object sender,
            EventArgs e)
        {
            UpdateMinMax(false);
        }

        private void OnHighestRoutedVtlChanged(
            object sender,
            EventArgs e)
        {
            UpdateMinMax(false);
        }

        private void OnBlacklightPortModeChanged(
            object sender,
            EventArgs e)
        {
            // Only mode-change args reset the count to 0; other display-change args are ignored.
            if (e is EnumValueEventArgs<BlacklightPortMode>)
            {
                RealValueEventArgs resetValue = new RealValueEventArgs(0);
                SetValue(resetValue);
            }
        }
    }
}
