/*
 * Driver for one model of the device family. Once the base class has built and registered I/O, it
 * takes the per-input and per-output parameters of the DAW sub-host collection and registers them
 * with aggregate parameters for input attention, clear-all-attention, recalibrate-all and
 * overload. It also toggles a plugin for the ownership macros on the transport and routing
 * domains. Separately, it follows the routing device's sample-rate handler, moving its
 * StatusChanged subscription whenever the routing device changes and removing it on dispose.
 * Snapshots go through the enumerated parameter collection, and device parameters are attached
 * only after the base class has attached its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.DanteDotNet.Routing;
using static PRIRORA.UtilsLib.EnumerableExtensions;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Declares 16 analogue inputs and a count of 2 for the last argument, with the remaining
    /// counts fixed by this attribute; the base class reads RensaviaInputCount and DanteModuleCount from
    /// it to size the extra I/O.
    /// </summary>
    [SB_16_12_Specification(16, 8, 0, 0, 4, 4, 2,
        ImplementsRenraTroProtocol = true)]
    [DeviceContracts]
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("SB 16.12", false)]
    internal sealed class SB_16_12_A_DeviceDriver : SB_16_12_DeviceDriverBase, IHasRecalibrateAllParameter
    {
        /// <summary>
        /// DAW sub-host collection, set in BuildIOParameters and read by every registration step
        /// and by UpdateRecalibrateAllParameter.
        /// </summary>
        private DeviceIOCollection analogueIO;

        private List<DeviceParameter> deviceParameters;

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private EnumeratedParametersCollection<DeviceParameterId> enumeratedParameters;

        /// <summary>
        /// Logical OR over each analogue input's attention switch, filled in
        /// RegisterAttentionParameters.
        /// </summary>
        private LogicalOrDeviceParameter inputAttentionParameter;

        /// <summary>
        /// Logical OR over the overload flags of both inputs and outputs, filled in
        /// RegisterOverloadParameters.
        /// </summary>
        private LogicalOrDeviceParameter overloadParameter;

        private MultiSwitchStateDeviceParameter clearAllAttentionParameter;

        /// <summary>
        /// Holds the per-input reset parameters, re-registered whenever an input mode changes.
        /// </summary>
        private MultiSwitchStateDeviceParameter recalibrateAllParameter;

        private ComparisonDeviceParameter comparisonParameter;

        /// <summary>
        /// The three ownership macros may be null individually; HandleBuiltAndRegisteredIO filters
        /// them before use.
        /// </summary>
        private OwnershipMacroDeviceParameter firstOwnershipMacro;

        private OwnershipMacroDeviceParameter secondOwnershipMacro;

        private OwnershipMacroDeviceParameter thirdOwnershipMacro;

        private LocalOwnershipStateDeviceParameter localOwnershipParameter;

        private IntDeviceParameter inputIntParameter;

        private RoutingDevice routingDevice;

        private DeviceSampleRateHandler sampleRateHandler;

        public SB_16_12_A_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {

        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            typeof(SB_16_12_A_DeviceDriver).FullName);

        /// <summary>
        /// The name carries an "(info)" suffix and the level is Information, so this source can be
        /// configured apart from the main trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(
            typeof(SB_16_12_A_DeviceDriver).FullName + "(info)",
            SourceLevels.Information);

        public override SeverityTraceSource Trace {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace {
            get { return infoTrace; }
        }

        /// <summary>
        /// Model B uses a different prefix, which keeps parameter names from the two models
        /// distinct.
        /// </summary>
        public override string ParameterNamePrefix { get { return "SB_16_12.DeviceA."; } }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter {
            get { return localOwnershipParameter; }
        }

        public MultiSwitchStateDeviceParameter RecalibrateAllParameter { get { return recalibrateAllParameter; } }

        public override DeviceParameter GetClearAllAttentionDeviceParameter() {
            return clearAllAttentionParameter;
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() {
            return new ComponentSymbolSite();
        }

        /// <summary>
        /// The old handler is unsubscribed before the new one is fetched, so a replaced handler
        /// stops calling back here and repeated calls with the same handler leave one subscription.
        /// If DanteRoutingDeviceHost is null, both fields keep their old values and the previous
        /// handler is subscribed again. A null RoutingDevice yields a null handler through ?., and
        /// then nothing is subscribed.
        /// </summary>
        protected override void HandleRoutingDeviceChanged() {
            if (sampleRateHandler != null) {
                sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
            }
            if (DanteRoutingDeviceHost != null) {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
            if (sampleRateHandler != null) {
                sampleRateHandler.StatusChanged += OnSampleRateStatusChanged;
            }

            base.HandleRoutingDeviceChanged();
        }

        private void OnSampleRateStatusChanged(object sender, EventArgs e) {
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() {
            return renraTroParametersBuilder;
        }

        /// <summary>
        /// Registration order is the int parameter, attention, recalibrate, then overload, and the
        /// base call comes last. Enumerable.Cast throws InvalidCastException if any input is not a
        /// ProcessEditorSymbolSite.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO() {
            RegisterInputIntParameter(analogueIO);
            RegisterAttentionParameters(analogueIO);
            RegisterRecalibrateParameters();
            RegisterOverloadParameters(analogueIO);

            // With all three macros null, an empty array reaches both TogglePlugin calls.
            OwnershipMacroDeviceParameter[] ownershipMacros = new[] {firstOwnershipMacro, secondOwnershipMacro, thirdOwnershipMacro}.WhereNotNull().ToArray();

            MenuResolverSymbolSite.TogglePlugin(this, ownershipMacros, DomainId.TRANSPORT);
            MenuResolverSymbolSite.TogglePlugin(this, ownershipMacros, DomainId.ROUTING);

            base.HandleBuiltAndRegisteredIO();
        }

        /// <summary>
        /// The collection is fetched before the base call; if it is null, the asserts in the later
        /// registration methods fail.
        /// </summary>
        protected override void BuildIOParameters() {
            analogueIO = GetDeviceIOCollection(SubHostId.DAW);

            base.BuildIOParameters();
        }

        public override Snapshot TakeSnapshotOfDeviceParameters() {
            // The null-conditional operator returns null when the enumerated collection is unset.
            return enumeratedParameters?.TakeSnapshotOfParameters();
        }

        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot) {
            // Parameters are reordered for recall before the snapshot is applied, and nothing
            // happens when the collection is unset.
            enumeratedParameters?.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }

        protected override void AttachDeviceParameters(Host netHost) {
            base.AttachDeviceParameters(netHost);

            // WhereNotNull keeps unset entries out of AttachParameter.
            foreach (DeviceParameter parameter in deviceParameters.WhereNotNull()) {
                AttachParameter(parameter);
            }
        }

        protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter() {
            return localOwnershipParameter;
        }

        public void RegisterInputIntParameter(DeviceIOCollection collection) {
            PriroraAssert.Assert(collection != null);
            // Every input receives the same inputIntParameter instance, so all inputs share one
            // parameter.
            foreach (ProcessEditorSymbolSite input in collection.Inputs.Cast<ProcessEditorSymbolSite>()) {
                input.PublishNetworkAndSaveStream(inputIntParameter);
            }
        }

        private void RegisterAttentionParameters(DeviceIOCollection collection) {
            PriroraAssert.Assert(collection != null);

            // The one-element outer array flattens to a single sequence with one switch per input.
            BoolDeviceParameter<bool>[] switchParameters = new[] {
                collection.Inputs.Cast<ProcessEditorSymbolSite>().Select(input => input.HideTeltanexAndSaveStream)
            }.Flatten().ToArray();

            // Both aggregates receive the same array, so clear-all-attention and input attention
            // cover exactly the same switches.
            clearAllAttentionParameter.RegisterSwitchParameters(switchParameters);
            inputAttentionParameter.RegisterSwitchParameters(switchParameters);
        }

        private void RegisterRecalibrateParameters() {
            PriroraAssert.Assert(analogueIO != null);
            // Registers the current set right away, then again on each mode update of any input.
            UpdateRecalibrateAllParameter();
            foreach (EnumDeviceParameter<AnalogueInputMode> inputMode in new[] {
                analogueIO.Inputs.Cast<ProcessEditorSymbolSite>().Select(input => input.BuildTextFileAndSaveStream)
            }.Flatten().ToArray()) {
                inputMode.ValueUpdated += OnAnalogueInputModeUpdated;
            }
        }

        private void OnAnalogueInputModeUpdated(object sender, EventArgs e) {
            UpdateRecalibrateAllParameter();
        }

        private void UpdateRecalibrateAllParameter() {
            ResetGainCompensationDeviceParameter[] resetParameters = new[] {
                analogueIO.Inputs.Cast<ProcessEditorSymbolSite>().Select(input => input.OpenSolutionAndSaveStream)
            }.Flatten().ToArray();

            // Clearing first means each call replaces the registered set rather than adding to it.
            recalibrateAllParameter.DeregisterAllSwitchParameters();
            recalibrateAllParameter.RegisterSwitchParameters(resetParameters);
        }

        public void RegisterOverloadParameters(DeviceIOCollection collection) {
            // Inputs go through SelectMany, so each input may add zero or more flags, while each
            // output adds exactly one; the result is a single array.
            BoolDeviceParameter<bool>[] switchParameters = new[] {
                collection.Inputs.Cast<ProcessEditorSymbolSite>().SelectMany(input => input.TestPackageAndSaveStream),
                collection.Outputs.Cast<ActionLayoutSymbolSite>().Select(output => output.SignalOverloadFlagParameter)
            }.Flatten().ToArray();

            overloadParameter.RegisterSwitchParameters(switchParameters);
        }

        /// <summary>
        /// The handler is unsubscribed only when disposing managed state, and base.Dispose runs in
        /// finally even if that step throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    if (sampleRateHandler != null) {
                        sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
                        sampleRateHandler = null;
                    }
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates an A driver for a given host and index, and passes the classification to the
        /// base factory.
        /// </summary>
        internal sealed class Factory : EditorCollectionSymbolSite<SB_16_12_A_DeviceDriver> {
            internal Factory(SB_16_12_A_DeviceClassification classification) : base(classification) {

            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) {
                return new SB_16_12_A_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
