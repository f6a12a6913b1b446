using System;
using PRIRORA.Severity;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.ZenleLin.Driver.Properties;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Extensions.Configuration;
using PRIRORA.NetworkTypes.FileMappers.ConfigurationPersisters.Pdc;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODeviceProxy;

namespace ZenleLin.Driver
{
    internal abstract partial class ZenleLinDeviceDriverBase : DanteDeviceDriver<DeviceParameterId>
    {
        internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // Subscribing after base.BuildAndRegisterIO matters, since the Enable parameter is
            // looked up from what the base has registered and an earlier lookup could find
            // nothing.
            SubscribeToEnableParameter();
            // FreeTemplateAndPublishAssistant is not defined in the shown code of this class; it
            // runs only after the base has built the IO and the Enable handlers are attached.
            FreeTemplateAndPublishAssistant();
        }

        private void SubscribeToEnableParameter()
        {
            var enableParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
            // With no Enable parameter there is nothing to watch, so the devices' net status is
            // left as the base set it.
            if (enableParameter == null)
            {
                return;
            }
            enableParameter.ValueUpdated += OnEnableValueUpdated;
            enableParameter.IsEnabledChanged += OnEnableIsEnabledChanged;
        }

        private void UnsubscribeFromEnableParameter()
        {
            var enableParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
            if (enableParameter == null)
            {
                return;
            }
            enableParameter.ValueUpdated -= OnEnableValueUpdated;
            enableParameter.IsEnabledChanged -= OnEnableIsEnabledChanged;
        }

        private void UpdateDevicesNetStatus()
        {
            var enableParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
            var devices = GetDeviceIOCollection(SubHostId.DevicesPrefix);
            // Either piece can be absent, and then the status is left as it was rather than
            // forced.
            if (enableParameter == null || devices == null)
            {
                return;
            }
            // Devices stay Online unless Enable is both enabled and false; a disabled Enable
            // control never takes them offline.
            devices.SubHost.NetStatus = !enableParameter.IsEnabled || enableParameter.FormattedValue
                                                          ? NetworkStatus.Online
                                                          : NetworkStatus.Disabled;
        }

        private void OnEnableValueUpdated(object sender,
                                          ParameterValueEventArgs<bool> e)
        {
            UpdateDevicesNetStatus();
        }

        private void OnEnableIsEnabledChanged(object sender, EventArgs e)
        {
            UpdateDevicesNetStatus();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are removed only on explicit disposal; the finally block makes sure the
                // base is disposed even if unsubscribing throws.
                if (disposing)
                {
                    UnsubscribeFromEnableParameter();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
