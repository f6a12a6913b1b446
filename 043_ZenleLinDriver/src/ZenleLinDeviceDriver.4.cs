/*
 * Defines the ZenleLin device drivers: a shared abstract base plus a standard and an SRC variant
 * that differ in classification, specification attributes and trace name, with only the standard
 * one adding diagnostic events. After the base builds and registers IO, the driver subscribes to
 * the trace LED parameter and mirrors its value and enabled flag onto the network status of the
 * Fpga sub-host. Disposal removes those subscriptions before the base is disposed.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolteRen;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace ZenleLin.Driver
{
    abstract partial class ZenleLinDeviceDriverBase : DanteDeviceDriver<DeviceParameterId>
    {
        internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost, ResourceImporter resources) : base(host, indexOnHost, resources)
        {
        }

        /// <summary>
        /// Both variants share this GPI channel builder, which receives the imported resources.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return (new GpiChannelsBuilder(resources));
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Runs first so the lookups below see what the base has registered; UpdateNetStatus
            // then sets the initial status instead of waiting for the first event.
            base.BuildAndRegisterIO(netHost);

            SubscribeToActivityLed();
            UpdateNetStatus();
        }

        void SubscribeToActivityLed()
        {
            BoolDeviceParameter activityLedState = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.TraceLedState);

            // If the parameter is missing no handlers are attached, and UpdateNetStatus also does
            // nothing since it makes the same check.
            if (activityLedState != null)
            {
                activityLedState.ValueUpdated += OnActivityLedValueUpdated;
                activityLedState.IsEnabledChanged += (OnActivityLedIsEnabledChanged);
            }
        }

        void UnsubscribeFromActivityLed()
        {
            // Looks the parameter up again rather than keeping a reference from subscription, so
            // both lookups must return the same instance for the handlers to be removed.
            BoolDeviceParameter activityLedState = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.TraceLedState);

            if (activityLedState != null)
            {
                activityLedState.ValueUpdated -= OnActivityLedValueUpdated;
                activityLedState.IsEnabledChanged -= (OnActivityLedIsEnabledChanged);
            }
        }

        void UpdateNetStatus()
        {
            BoolDeviceParameter activityLedState = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.TraceLedState);
            DeviceIOCollection subHost = GetDeviceIOCollection(SubHostId.Fpga);

            if (activityLedState != null && subHost != null)
            {
                // Red when the parameter is disabled or its value is true, Normal only when it is
                // enabled and false; e.g. enabled with value false gives Normal, disabled with
                // value false still gives Red. Nothing changes when either the parameter or the
                // Fpga sub-host is missing.
                subHost.SubHost.NetStatus = !activityLedState.IsEnabled || activityLedState.FormattedValue
                                                ? NetworkStatus.Red
                                                : NetworkStatus.Normal;
            }
        }

        void OnActivityLedValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateNetStatus();
        }

        void OnActivityLedIsEnabledChanged(object sender, EventArgs e)
        {
            UpdateNetStatus();
        }

        /// <summary>
        /// Handlers are removed only on explicit disposal; the finally makes the base dispose run
        /// even if unsubscribing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    UnsubscribeFromActivityLed();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin", false)]
    [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
    {
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        static readonly SeverityTraceSource TraceInstance = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        public override SeverityTraceSource Trace
        {
            get { return TraceInstance; }
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return (new ZenleLinDiagnosticEventsBuilder(resources));
        }
    }

    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin SRC", false)]
    [DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase 
    {
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        static readonly SeverityTraceSource TraceInstance = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
        public override SeverityTraceSource Trace
        {
            get { return TraceInstance; }
        }
    }
}
