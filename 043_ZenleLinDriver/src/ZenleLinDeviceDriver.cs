/*
 * Defines two device drivers, a 512-channel one and a 256-channel SRC one, on a shared base that
 * links the IsOwningNetwork bool parameter to the connection of the Ownership sub-host. After the
 * base class builds and registers the IO, the shared base subscribes to the parameter's value and
 * enabled-state changes, and each change recomputes whether the Ownership sub-host is connected;
 * Dispose unsubscribes. A composition entry point is exported for server bootstrap, and a static
 * helper yields two fixed GPI identifiers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ZenleLin.Driver
{
    internal abstract partial class ZenleLinDeviceDriverBase : DanteDeviceDriver<DeviceParameterId>
    {
        internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        /// <summary>
        /// Calls the base build first and only then looks up the IsOwningNetwork parameter to
        /// attach handlers; the domain split runs last, after the handlers are in place.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            this.AttachOwningNetworkParameterHandlers();
            this.SplitClientAndReplaceDomain();
        }

        private void AttachOwningNetworkParameterHandlers()
        {
            // If the IsOwningNetwork parameter is not found, nothing is attached and these
            // handlers never recompute the Ownership sub-host connection.
            BoolDeviceParameter driverInstallationCondition = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.IsOwningNetwork);
            if (driverInstallationCondition != null)
            {
                driverInstallationCondition.ValueUpdated += this.OnOwningNetworkValueUpdated;
                driverInstallationCondition.IsEnabledChanged += this.OnOwningNetworkEnabledChanged;
            }
        }

        /// <summary>
        /// Mirrors the attach step: looks up the same parameter and removes the same two handlers,
        /// doing nothing if the parameter is not found.
        /// </summary>
        private void DetachOwningNetworkParameterHandlers()
        {
            BoolDeviceParameter driverInstallationCondition = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.IsOwningNetwork);
            if (driverInstallationCondition != null)
            {
                driverInstallationCondition.ValueUpdated -= this.OnOwningNetworkValueUpdated;
                driverInstallationCondition.IsEnabledChanged -= this.OnOwningNetworkEnabledChanged;
            }
        }

        /// <summary>
        /// Connects the Ownership sub-host unless the IsOwningNetwork parameter is enabled and
        /// false: disabled gives connected whatever the value, enabled and true gives connected,
        /// enabled and false gives disconnected. Nothing changes if either the parameter or the
        /// Ownership IO collection is absent.
        /// </summary>
        private void UpdateOwnershipSubHostConnection()
        {
            BoolDeviceParameter ownOrTakeAllDomainsParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.IsOwningNetwork);
            DeviceIOCollection ownerNameIo = GetDeviceIOCollection(SubHostId.Ownership);
            if (ownOrTakeAllDomainsParameter != null && ownerNameIo != null)
                ownerNameIo.SubHost.IsConnected = !ownOrTakeAllDomainsParameter.IsEnabled || ownOrTakeAllDomainsParameter.FormattedValue;
        }

        /// <summary>
        /// Both the value event and the enabled event lead to the same recomputation, because the
        /// result depends on both the value and the enabled state.
        /// </summary>
        private void OnOwningNetworkValueUpdated(Object o, ParameterValueEventArgs<Boolean> e)
        {
            this.UpdateOwnershipSubHostConnection();
        }

        private void OnOwningNetworkEnabledChanged(Object o, EventArgs e)
        {
            this.UpdateOwnershipSubHostConnection();
        }

        #region destruction

        /// <summary>
        /// Handlers are removed only when disposing is true; the finally block runs the base
        /// dispose even if detaching throws.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // remove event handlers
                    this.DetachOwningNetworkParameterHandlers();
                }
            }
            finally
            {
                // always call the base to ensure its dispose sequence is executed
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// These attributes describe this device type: up to 512 inputs and outputs, 12 GPI inputs and
    /// 12 GPI outputs, no surface groups and two power supplies.
    /// </summary>
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("ZenleLin", false)]
    [DeviceSpecification(maxInputCount: 512, maxOutputCount: 512,
        maxGpiInputCount: 12, maxGpiOutputCount: 12,
        maxSurfaceGroupInputCount: 0, maxSurfaceGroupOutputCount: 0,
        ImplementsRenraTroProtocol = true
        , PsuCount = 2)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
    {
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Trace sources are static, so all instances of this driver write to the same named
        /// source; the info source is created at Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        public override SeverityTraceSource Trace => trace;

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource InfoTrace => infoTrace;

        /// <summary>
        /// Only this driver overrides the diagnostic events builder; the SRC driver keeps the base
        /// behaviour.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new ZenleLinDeviceDiagnosticEventsBuilder();
        }
    }

    /// <summary>
    /// Matches the driver above except for the classification name, the 256 input and output limit
    /// and the absence of a diagnostic events builder override.
    /// </summary>
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("ZenleLin SRC", false)]
    [DeviceSpecification(maxInputCount: 256, maxOutputCount: 256,
        maxGpiInputCount: 12, maxGpiOutputCount: 12,
        maxSurfaceGroupInputCount: 0, maxSurfaceGroupOutputCount: 0,
        ImplementsRenraTroProtocol = true
        , PsuCount = 2)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase
    {
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
        public override SeverityTraceSource Trace => trace;

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);
        public override SeverityTraceSource InfoTrace => infoTrace;
    }

    /// <summary>
    /// Exported through MEF as an IServerBootstrapComponent so the bootstrap can discover and
    /// create it; construction is traced as soon as an instance is created.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ZenleLinDeviceCompositionEntryPoint : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal ZenleLinDeviceCompositionEntryPoint()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }

    internal static class ZenleLinGpiIdExtension
    {
        /// <summary>
        /// Two fixed 64-bit identifiers built from eight-byte arrays; they are created once and
        /// reused.
        /// </summary>
        private static readonly SolteRen.Id64 gpiOutputState = new SolteRen.Id64(new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x06, 0x2D, 0x15, 0x11 });
        private static readonly SolteRen.Id64 gpiOutputStatus = new SolteRen.Id64(new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x06, 0x2D, 0x93, 0x21 });

        /// <summary>
        /// An iterator: each enumeration yields the two identifiers in this order, state before
        /// status, and returns the same instances every time.
        /// </summary>
        public static IEnumerable<SolteRen.Id64> GpiIds
        {
            get
            {
                yield return gpiOutputState;
                yield return gpiOutputStatus;
            }
        }
    }
}
