/*
 * Driver for the B model, a smaller sibling of the A driver. Once the base class has built and
 * registered I/O, it looks up the DAW sub-host collection and registers each input's int,
 * attention and overload parameters. Unlike A, it keeps no collection field and registers no
 * clear-all-attention, recalibrate or output overload parameters. It also leaves snapshotting and
 * sample-rate tracking to the base class and returns null for the RenraTro builder. Device
 * parameters are attached after the base class attaches its own.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using static PRIRORA.UtilsLib.EnumerableExtensions;


namespace SB_16_12.Driver
{
    /// <summary>
    /// This model declares 16 inputs and no RENSAVIA or Dante module I/O, so the base class builds no
    /// extra I/O collections for it.
    /// </summary>
    [DeviceContracts]
    [DeviceClassification("SB 16.12 B", false)]
    [SB_16_12_Specification(16, 0, 0, 0, 0, 0, 0,
        ImplementsRenraTroProtocol = true)]
    internal sealed class SB_16_12_B_DeviceDriver : SB_16_12_DeviceDriverBase {
        /// <summary>
        /// Attached to the host in AttachDeviceParameters, with unset entries skipped.
        /// </summary>
        private List<DeviceParameter> deviceParameters;

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private LogicalOrDeviceParameter inputAttentionParameter;

        private LogicalOrDeviceParameter overloadParameter;

        private LocalOwnershipStateDeviceParameter localOwnershipParameter;

        /// <summary>
        /// A single instance handed to every analogue input in RegisterInputIntParameter.
        /// </summary>
        private IntDeviceParameter inputIntParameter;

        public SB_16_12_B_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {

        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            typeof(SB_16_12_B_DeviceDriver).FullName);

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(
            typeof(SB_16_12_B_DeviceDriver).FullName + "(info)",
            SourceLevels.Information);

        public override SeverityTraceSource Trace { get { return trace; } }

        public override SeverityTraceSource InfoTrace { get { return infoTrace; } }

        /// <summary>
        /// Keeps B's parameter names distinct from those of model A.
        /// </summary>
        public override string ParameterNamePrefix { get { return "SB_16_12.DeviceB."; } }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter {
            get { return localOwnershipParameter; }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() {
            return new MenuItemDesignerSymbolSite();
        }

        /// <summary>
        /// This model provides no RenraTro parameter builder, even though the attribute marks the
        /// protocol as implemented.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() {
            return null;
        }

        protected override void HandleBuiltAndRegisteredIO() {
            // The collection is fetched locally on each call instead of being stored, and the base
            // call runs only after all three registrations.
            DeviceIOCollection analogueIO = GetDeviceIOCollection(SubHostId.DAW);

            RegisterInputIntParameter(analogueIO);
            RegisterAttentionParameters(analogueIO);
            RegisterOverloadParameters(analogueIO);

            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters(Host netHost) {
            base.AttachDeviceParameters(netHost);

            // Base parameters are already attached at this point; WhereNotNull keeps unset entries
            // out of AttachParameter.
            foreach (DeviceParameter parameter in deviceParameters.WhereNotNull()) {
                AttachParameter(parameter);
            }
        }

        protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter() {
            return localOwnershipParameter;
        }

        public void RegisterInputIntParameter(DeviceIOCollection collection) {
            PriroraAssert.Assert(collection != null);
            // Cast throws InvalidCastException if any input is not a MethodTypeSymbolSite; every
            // input shares the same int parameter.
            foreach (MethodTypeSymbolSite input in collection.Inputs.Cast<MethodTypeSymbolSite>()) {
                input.PublishNetworkAndSaveStream(inputIntParameter);
            }
        }

        private void RegisterAttentionParameters(DeviceIOCollection collection) {
            PriroraAssert.Assert(collection != null);

            // One attention switch per input; unlike A, nothing else receives this array.
            BoolDeviceParameter<bool>[] switchParameters = new[] {
                collection.Inputs.Cast<MethodTypeSymbolSite>().Select(input => input.HideTeltanexAndSaveStream)
            }.Flatten().ToArray();

            inputAttentionParameter.RegisterSwitchParameters(switchParameters);
        }

        public void RegisterOverloadParameters(DeviceIOCollection collection) {
            PriroraAssert.Assert(collection != null);

            // Only input flags are collected, and SelectMany lets each input add zero or more of
            // them.
            BoolDeviceParameter<bool>[] switchParameters = new[] {
                collection.Inputs.Cast<MethodTypeSymbolSite>().SelectMany(input => input.TestPackageAndSaveStream)
            }.Flatten().ToArray();

            overloadParameter.RegisterSwitchParameters(switchParameters);
        }

        /// <summary>
        /// Creates a B driver for a given host and index, and passes the classification to the base
        /// factory.
        /// </summary>
        internal sealed class Factory : EditorCollectionSymbolSite<SB_16_12_B_DeviceDriver> {
            internal Factory(SB_16_12_B_DeviceClassification classification) : base(classification) {

            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) {
                return new SB_16_12_B_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
