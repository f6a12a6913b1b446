using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.RenveliaDanteDevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>Common base class for Dante device drivers manufactured by Renvelia.</summary>
    // ReSharper disable once InconsistentNaming
    public abstract class DeviceDriver : RenveliaDanteDevice.DeviceDriver, IHostsDeviceParameters
    {
        /// <summary>Constructor.</summary>
        ///
        /// <param name="host">      The host.</param>
        /// <param name="indexOnHost">Zero-based index of the on host.</param>
        protected DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {}

        /// <summary>
        /// Gets a value indicating whether this object is connection allowed.
        /// </summary>
        ///
        /// <value>true if this object is connection allowed, false if not.</value>
        public override bool IsConnectionAllowed => LicensedFeaturesProviderRegistry.Instance.IsFeatureLicensed(
                                                        NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.RenveliaWirelessControl) != false;

        /// <summary>Gets the connection address.</summary>
        ///
        /// <value>The connection address.</value>
        #region Configuration
        protected override string ConnectionAddress
        {
            // Null when the parameter has not been built yet, which makes HasConfigData report
            // false.
            get { return GetConnectionAddressParameter()?.FormattedValue; }
            set
            {
                // Writes go through the parameter's request path, so a value set before the
                // parameters exist is dropped without error.
                var parameter = GetConnectionAddressParameter();
                parameter?.RequestSet(value);
            }
        }

        /// <summary>Gets a value indicating whether this object has configuration data.</summary>
        ///
        /// <value>true if this object has configuration data, false if not.</value>
        public override bool HasConfigData
        {
            // A null, empty or whitespace-only address counts as no configuration, so nothing is
            // saved for an unconfigured device.
            get { return string.IsNullOrWhiteSpace(ConnectionAddress) == false; }
        }

        /// <summary>Builds configuration data.</summary>
        ///
        /// <returns>The configuration data.</returns>
        public override DanteDeviceConfigurationMemento BuildConfigData()
        {
            // Only the address and port are stored; DataVersion 1 marks this layout for the load
            // side.
            var configData = new SerialDanteDeviceConfigurationMemento
                             {
                                 DataVersion = 1, ConnectionAddress = ConnectionAddress, ConnectionPort = ConnectionPort
                             };
            return configData;
        }

        /// <summary>Loads a configuration.</summary>
        ///
        /// <param name="data">The data.</param>
        public override void LoadConfigData(DanteDeviceConfigurationMemento data)
        {
            // Mementos of any other type are ignored, leaving the current address unchanged.
            if (data is SerialDanteDeviceConfigurationMemento configData)
            {
                var parameter = GetConnectionAddressParameter();
                // Unlike the setter, this uses RequestSetValue, so loading restores the value
                // through a different request path than editing does.
                parameter?.RequestSetValue(configData.ConnectionAddress);
            }
        }
        #endregion

        /// <summary>Handles the built and registered i/o.</summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            var connectionAddress = GetConnectionAddressParameter();
            // Subclasses must build the address parameter in BuildDeviceParameters before this
            // runs, or the subscription below fails.
            PriroraAssert.Assert(connectionAddress != null, "ConnectionAddress Parameter not found.");
            // Every change to the address, including one from loading a configuration, routes to
            // HandleConnectionAddressChanged.
            connectionAddress.ValueUpdated += TestAspectAndAddCommand;

            // Subscribing before the base call means the handler is in place for any update the
            // base step triggers.
            base.HandleBuiltAndRegisteredIO();
        }

        /// <summary>Builds io parameters.</summary>
        protected override void BuildIOParameters()
        {
            // Each channel builds its own parameters; these devices have no local ownership.
            DanteDeviceIO.ForEach(channel => channel.BuildParameters(null));
        }

        /// <summary>Builds device parameters.</summary>
        protected override void BuildDeviceParameters()
        {
        }

        /// <summary>Handles a connection state changed event.</summary>
        ///
        /// <param name="isConnected">true if is connected.</param>
        protected override void HandleConnectionStateChanged(bool isConnected)
        {
            // The status parameter is updated before the base reacts, so observers see the new
            // state first.
            GetConnectionStatusParameter()?.RequestSetValue(isConnected);

            base.HandleConnectionStateChanged(isConnected);
        }

        /// <summary>Event handler. Called by connectionAddress for ValueUpdated events.</summary>
        ///
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">     Value updated event information.</param>
        private void TestAspectAndAddCommand(object sender, ParameterValueUpdatedEventArgs<string> e)
        {
            // The event arguments are not used; any value update counts as an address change.
            HandleConnectionAddressChanged();
        }

        #region Implementation of IHostsDeviceParameters
        /// <summary>
        /// These members set how the parameters built by this driver are named and grouped, so
        /// changing them renames every parameter.
        /// </summary>
        bool IHostsDeviceParameters.CanBeWrittenTo => true;

        Families IHostsDeviceParameters.Family => Families.Dante;

        /// <summary>
        /// Parameter names become this prefix plus the context name, for example
        /// "RenveliaWirelessStagebox.Device.ConnectionAddress".
        /// </summary>
        string IHostsDeviceParameters.ParameterNamePrefix => "RenveliaWirelessStagebox.Device.";

        string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;
        #endregion
    }
}
