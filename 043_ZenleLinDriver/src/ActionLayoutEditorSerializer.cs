/*
 * Device driver base class that links the connected state of its GPI output sub-host to the
 * OwnershipEnable device parameter. After the base class has built and registered IO, it
 * subscribes to that parameter's value and enabled-state events. Each event recomputes whether GPI
 * outputs are connected, and Dispose removes the same handlers. GPI channels come from a
 * GpiChannelsBuilder.
 */
using System;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    internal abstract partial class ActionLayoutEditorSerializer : DanteDeviceDriver<DeviceParameterId>
    {
        internal ActionLayoutEditorSerializer(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {
        }

        /// <summary>
        /// The base driver gets its GPI channel builder here, and each call returns a new instance.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base registration runs before the subscription. If the parameter lookup then yields
            // null, no handler is attached.
            base.BuildAndRegisterIO(netHost);

            this.SubscribeOwnershipEnable();
            this.UnregisterSymbolAndReplaceBuilder();
        }

        private void SubscribeOwnershipEnable()
        {
            var ownershipEnable = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.OwnershipEnable);
            if (ownershipEnable != null)
            {
                ownershipEnable.ValueUpdated += this.OnOwnershipEnableValueUpdated;
                ownershipEnable.IsEnabledChanged += this.OnOwnershipEnableIsEnabledChanged;
            }
        }

        /// <summary>
        /// Mirrors SubscribeOwnershipEnable. It looks the parameter up again and detaches the same
        /// two handlers.
        /// </summary>
        private void UnsubscribeOwnershipEnable()
        {
            var ownershipEnable = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.OwnershipEnable);
            if (ownershipEnable != null)
            {
                ownershipEnable.ValueUpdated -= this.OnOwnershipEnableValueUpdated;
                ownershipEnable.IsEnabledChanged -= this.OnOwnershipEnableIsEnabledChanged;
            }
        }

        private void UpdateGpiOutputsConnected()
        {
            var ownershipEnable = this.GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.OwnershipEnable);
            var gpiOutputs = this.GetDeviceIOCollection(SubHostId.GpiOutputs);

            // If either the parameter or the GPI output collection is absent, the connected state
            // is left as it was.
            if (ownershipEnable != null && gpiOutputs != null)
            {
                // While ownership enable is disabled, outputs stay connected; once it is enabled,
                // they follow its value. For example, IsEnabled false gives true whatever the
                // value, and IsEnabled true with FormattedValue false gives false.
                gpiOutputs.SubHost.IsConnected = !ownershipEnable.IsEnabled || ownershipEnable.FormattedValue;
            }
        }

        private void OnOwnershipEnableValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.UpdateGpiOutputsConnected();
        }

        private void OnOwnershipEnableIsEnabledChanged(object sender, System.EventArgs e)
        {
            this.UpdateGpiOutputsConnected();
        }

        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base disposal run even if unsubscribing throws. Handlers are
            // detached only when disposing is true.
            try
            {
                if (disposing)
                {
                    this.UnsubscribeOwnershipEnable();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
