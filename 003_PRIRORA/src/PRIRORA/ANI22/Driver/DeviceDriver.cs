/*
 * Drives an ANI22 device over a serial-hosted connection. It exposes the connection address and
 * connection status as device parameters and saves and restores the address through a serial
 * configuration memento. After the base class builds the IO, it subscribes to changes of the
 * address parameter so that each change triggers HandleConnectionAddressChanged. Changes in
 * connection state are written to the status parameter before the base class handles them. The
 * nested DeviceFactory creates drivers for the registered classification.
 */
using System;
using System.Diagnostics;

using PRIRORA.ANI22;
using PRIRORA.ANI22.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.RenveliaDanteDevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.ANI22.Driver
{
    [DeviceClassification("ANI22", false)]
    [DeviceSpecification(2, 2, 0, 0, 0, 0, ImplementsRenraTroProtocol = false)]
    public class DeviceDriver : PRIRORA.RenveliaDanteDevice.DeviceDriver<DeviceParameterId>
    {
        public DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ANI22.Driver.DeviceDriver");
        /// <summary>
        /// A second trace source filtered at Information level, separate from the general trace.
        /// </summary>
        private static readonly SeverityTraceSource _infoTrace = new SeverityTraceSource("ANI22.Driver.DeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace => _trace;
        public override SeverityTraceSource InfoTrace => _infoTrace;

        /// <summary>
        /// This can return null if the parameter has not been built yet, which is why the callers
        /// below use null-conditional access.
        /// </summary>
        protected override StringDeviceParameter GetConnectionAddressParameter()
        {
            return GetDeviceParameter<StringDeviceParameter>(DeviceParameterId.ConnectionAddress);
        }

        protected override BoolDeviceParameter GetConnectionStatusParameter()
        {
            return GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.ConnectionStatus);
        }

        /// <summary>
        /// When the parameter is missing, the getter returns null and the setter does nothing.
        /// Setting goes through RequestSet, so it passes the formatted string instead of assigning
        /// a value directly.
        /// </summary>
        protected override string ConnectionAddress
        {
            get => GetConnectionAddressParameter()?.FormattedValue;
            set => GetConnectionAddressParameter()?.RequestSet(value);
        }

        /// <summary>
        /// False when the address is null, empty or only whitespace, including when the parameter
        /// does not exist.
        /// </summary>
        public override bool HasConfigData => !String.IsNullOrWhiteSpace(ConnectionAddress);

        /// <summary>
        /// DataVersion is fixed at 1. ConnectionPort is not defined in this class and comes from
        /// the base driver.
        /// </summary>
        public override DanteDeviceConfigurationMemento BuildConfigData()
        {
            return new SerialDanteDeviceConfigurationMemento
            {
                DataVersion = 1,
                ConnectionAddress = ConnectionAddress,
                ConnectionPort = ConnectionPort,
            };
        }

        /// <summary>
        /// Mementos of any other type are ignored. Only the address is restored; the saved port is
        /// not applied here.
        /// </summary>
        public override void LoadConfigData(DanteDeviceConfigurationMemento data)
        {
            if (data is SerialDanteDeviceConfigurationMemento d)
            {
                GetConnectionAddressParameter()?.RequestSetValue(d.ConnectionAddress);
            }
        }

        #region AudioDeviceBase

        /// <summary>
        /// Passes the driver itself as the serial connection host, so every channel parameter talks
        /// through this device.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => new DeviceAudioIOBuilder(this);

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call has to come first because the address parameter is expected to exist
            // only after the IO is built, and the assertion below checks this.
            base.BuildAndRegisterIO(netHost);

            var connectionAddress = GetConnectionAddressParameter();
            PriroraAssert.Assert(connectionAddress != null, "ConnectionAddress Parameter not found.");
            // The handler is attached here and is never detached in this class.
            connectionAddress.ValueUpdated += OnConnectionAddressUpdated;
        }

        #endregion

        protected override void HandleConnectionStateChanged(bool isConnected)
        {
            // The status parameter is updated before the base handling runs, so it already shows
            // the new state while that handling happens.
            GetConnectionStatusParameter()?.RequestSetValue(isConnected);
            base.HandleConnectionStateChanged(isConnected);
        }

        #region Private Methods

        /// <summary>
        /// Ignores the new value in the event arguments and calls the base handler, which reads the
        /// address again.
        /// </summary>
        private void OnConnectionAddressUpdated(object sender, ParameterValueUpdatedEventArgs<string> eventArgs)
        {
            HandleConnectionAddressChanged();
        }

        #endregion Private Methods

        /// <summary>
        /// Holds the classification passed in and returns it, and creates a new DeviceDriver for
        /// each host and index it is asked for.
        /// </summary>
        internal sealed class DeviceFactory : DeviceDriverFactory
        {
            private readonly DanteDeviceClassification _deviceClassification;

            internal DeviceFactory(DeviceClassification deviceClassification)
            {
                _deviceClassification = deviceClassification;
            }

            public override DanteDeviceClassification DeviceClassification => _deviceClassification;
            public override Type DeviceType => typeof(DeviceDriver);
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new DeviceDriver(host, indexOnHost);
            }
        }
    }
}
