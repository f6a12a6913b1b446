/*
 * Holds the behaviour shared by both ZenleLin drivers: the GPI channels builder and the link
 * between the SplitStream device parameter and the switch sub-host's network status. After the
 * base builds and registers I/O, the driver subscribes to the parameter's value and enabled events
 * and sets the status once. Each event then recomputes the status, and Dispose unsubscribes before
 * the base is disposed.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;

    internal abstract partial class ZenleLinDeviceDriverBase : DanteDeviceDriver<DeviceParameterId>
    {
        internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new PRIRORA.ZenleLin.Driver.Construction.GpiChannelsBuilder(resources);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base goes first so the SplitStream parameter and the switch collection exist
            // before they are looked up. The status is computed after subscribing, so a change
            // made between the two steps still gets handled.
            base.BuildAndRegisterIO(netHost);
            this.SubscribeToSplitStream();
            this.UpdateSwitchSubHostStatus();
        }

        private void SubscribeToSplitStream()
        {
            var splitStream = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.SplitStream);
            // A device without a SplitStream parameter gets no link, and its switch status is
            // never touched here.
            if (splitStream == null)
            {
                return;
            }

            splitStream.ValueUpdated += this.OnSplitStreamValueUpdated;
            splitStream.IsEnabledChanged += this.OnSplitStreamEnabledChanged;
        }

        private void UnsubscribeFromSplitStream()
        {
            var splitStream = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.SplitStream);
            if (splitStream == null)
            {
                return;
            }

            splitStream.ValueUpdated -= this.OnSplitStreamValueUpdated;
            splitStream.IsEnabledChanged -= this.OnSplitStreamEnabledChanged;
        }

        private void UpdateSwitchSubHostStatus()
        {
            var splitStream = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.SplitStream);
            var switchCollection = this.GetDeviceIOCollection(SubHostId.SwitchSubHost);

            // If either is missing, the status keeps whatever value it had.
            if (splitStream != null && switchCollection != null)
            {
                // The status is Ok only when the parameter is enabled and its value is false.
                // Enabled with true gives Disabled, and disabled with either value gives Disabled.
                switchCollection.SubHost.NetStatus = splitStream.IsEnabled && !splitStream.FormattedValue
                    ? NetworkStatus.Ok
                    : NetworkStatus.Disabled;
            }
        }

        private void OnSplitStreamValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.UpdateSwitchSubHostStatus();
        }

        private void OnSplitStreamEnabledChanged(object sender, System.EventArgs e)
        {
            this.UpdateSwitchSubHostStatus();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.UnsubscribeFromSplitStream();
                }
            }
            finally
            {
                // Runs even if unsubscribing throws.
                base.Dispose(disposing);
            }
        }
    }
}
