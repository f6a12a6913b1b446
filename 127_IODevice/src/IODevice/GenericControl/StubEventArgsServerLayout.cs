/*
 * Drives a "DeviceIsOnline" LED that is on only while a device is bound and that device reports
 * ConnectActivator as true. It starts Off with output marked valid. Binding a device through
 * UnregisterDialog moves the settings-change subscription to that device, marks the output invalid
 * and refreshes the LED. Unbinding marks the output valid and turns the LED off. A nested factory
 * is exported as a GroupTableServerLayout, so instances are created through that contract.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class StubEventArgsServerLayout : PackageEventArgsServerLayout, SymbolStreamServerLayout
    {
        public StubEventArgsServerLayout(AssignerRegularity assignerAspect, int boundaryState) :
            base(new FunctionId("DeviceIsOnline", assignerAspect, boundaryState, 0), DisplayAs.Led, LedValueEventArgs.Off)
        {
            SetOutputValidity(OutputValidity.Valid, true);
        }

        private DeviceOptionsServerLayout _device;

        public DeviceOptionsServerLayout UnregisterDialog
        {
            get { return _device; }
            set
            {
                // Assigning the same device again returns early, so its handler is not added a
                // second time and validity is not reset.
                if (ReferenceEquals(_device, value))
                {
                    return;
                }

                // The old device is unsubscribed first, so it can no longer update this LED after
                // being replaced.
                if (_device != null)
                {
                    _device.rootMessage -= OnDeviceSettingsChanged;
                }

                _device = value;
                if (_device != null)
                {
                    SetOutputValidity(OutputValidity.Invalid, true);
                    value.rootMessage += OnDeviceSettingsChanged;
                    UpdateDisplays();
                }
                else
                {
                    SetOutputValidity(OutputValidity.Valid, true);
                    UpdateDisplays();
                }
            }
        }

        private void OnDeviceSettingsChanged(object sender, StoreServiceServerLayout e)
        {
            if (e.Settings is DeviceSettings deviceSettings && deviceSettings.IsOnline.HasValue)
            {
                UpdateDisplays();
            }
        }

        private void UpdateDisplays()
        {
            // The field is read once, so the null check and the ConnectActivator read use the same
            // device even if the property is reassigned meanwhile.
            DeviceOptionsServerLayout inDevice = _device;

            SendToDisplays(inDevice != null && inDevice.ConnectActivator
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off);
        }

        /// <summary>
        /// The Export attribute makes this factory available as a GroupTableServerLayout. Each
        /// EnablePane call returns a new LED function with no device bound.
        /// </summary>
        [Export(typeof(GroupTableServerLayout))]
        private class Factory : GroupTableServerLayout
        {
            SymbolStreamServerLayout GroupTableServerLayout.EnablePane(AssignerRegularity assignerAspect, int boundaryState)
            {
                return new StubEventArgsServerLayout(assignerAspect, boundaryState);
            }
        }
    }
}
