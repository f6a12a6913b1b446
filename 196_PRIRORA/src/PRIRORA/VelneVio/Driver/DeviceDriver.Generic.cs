/*
 * Provides a generic device driver whose connection address lives in a device parameter rather
 * than a field. Reads and writes of the address go through that parameter. The parameter's value
 * is saved to, and restored from, a serial configuration memento. Once IO is built, the driver
 * subscribes to the parameter's updates, so any change to the address reaches
 * HandleConnectionAddressChanged. Connection state changes are also copied into the status
 * parameter.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using Domains = PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.RenveliaDanteDevice;
using PRIRORA.VelneVio.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.VelneVio.Driver
{
    /// <inheritdoc />
    /// <summary>
    /// This class is an abstract implementation of <see cref="P:IODevice.DeviceDriver" /> which implementors use in
    /// order to communicate with a Device.
    /// </summary>
    public abstract class DeviceDriver<TDeviceParameterId> : RenveliaDanteDevice.DeviceDriver<TDeviceParameterId> where TDeviceParameterId : struct
    {
        protected DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        protected override string ConnectionAddress
        {
            // Yields null when no address parameter exists, and HasConfigData then reports false.
            get => ((DeviceParameter<string, string>?)GetConnectionAddressParameter())?.FormattedValue;
            // Only requests the change through the parameter; if the parameter is missing, the
            // assignment does nothing.
            set => ((DeviceParameter<string, string>?)GetConnectionAddressParameter())?.RequestSet(value);
        }


        #region IDeviceConfiguration

        /// <summary>
        /// An address that is empty or only whitespace counts as no configuration.
        /// </summary>
        public override bool HasConfigData => !String.IsNullOrWhiteSpace(ConnectionAddress);

        /// <summary>
        /// The memento holds DataVersion 1, the current address and the port from the base driver.
        /// </summary>
        public override DanteDeviceConfigurationMemento BuildConfigData() =>
            new SerialDanteDeviceConfigurationMemento
            {
                DataVersion = 1,
                ConnectionAddress = ConnectionAddress,
                ConnectionPort = ConnectionPort
            };

        public override void LoadConfigData(DanteDeviceConfigurationMemento data)
        {
            // Mementos of any other type are ignored, and only the address is restored from a
            // matching one.
            if (data is SerialDanteDeviceConfigurationMemento memento)
            {
                ((DeviceParameter?) GetConnectionAddressParameter())?.RequestSetValue(memento.ConnectionAddress);
            }
        }

        #endregion

        #region TempestDante.IODevice.DeviceDriver

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => 
            new DeviceAudioIOBuilder(this);

        protected override void BuildAndRegisterIO(Domains.Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            var connectionAddressParameter = GetConnectionAddressParameter();
            // The subscription below dereferences the parameter, so the assert flags its absence
            // first.
            PriroraAssert.Assert(connectionAddressParameter != null, "ConnectionAddress Parameter not found.");

            connectionAddressParameter.ValueUpdated += OnConnectionAddressValueUpdated;
        }

        protected override void HandleConnectionStateChanged(bool isConnected)
        {
            ((DeviceParameter?) GetConnectionStatusParameter())?.RequestSetValue(isConnected);
            // The status parameter is updated before the base handling runs.
            base.HandleConnectionStateChanged(isConnected);
        }

        #endregion

        private void OnConnectionAddressValueUpdated(object? sender, ParameterValueUpdatedEventArgs<string> e)
        {
            // The event arguments are not used; the handler reads the address itself.
            HandleConnectionAddressChanged();
        }
    }
}
