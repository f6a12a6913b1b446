/*
 * Drives a switch-style LED from the online state of whichever driver is assigned to DeviceDriver.
 * The setter moves the SettingsChanged subscription from the old driver to the new one, flips
 * output validity and pushes the current state at once. Later settings events re-push the state
 * only when they carry an IsOnline value. The nested Factory builds one instance for a regularity
 * and regular.
 */
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Lights an LED while the attached device reports itself online; with no device attached the
    /// output is marked invalid and the LED shows off.
    /// </summary>
    public sealed class DeviceIsOnlineAssignerFunction : OutputOnlyAssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase _device;

        public DeviceIsOnlineAssignerFunction(AssignerRegularity regularity, int regular) : base(
            new FunctionId("DeviceIsOnline", regularity, regular, 0),
            DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
            // The output starts invalid because no driver is attached until DeviceDriver is
            // assigned.
            SetOutputValidity(OutputValidity.OutputInvalid, true);
        }

        public DeviceDriverBase DeviceDriver
        {
            get => _device;
            set
            {
                // Assigning the same driver again returns early, so the handler is never
                // subscribed twice to one driver.
                if (_device == value)
                    return;

                if (_device != null)
                {
                    // The old driver is detached before replacement, so its later settings events
                    // no longer reach this LED.
                    _device.SettingsChanged -= Device_SettingsChanged;
                }

                _device = value;

                if (value != null)
                {
                    SetOutputValidity(OutputValidity.OutputValid, true);
                    value.SettingsChanged += Device_SettingsChanged;
                    // The state is sent straight away rather than waiting for the next settings
                    // event from the new driver.
                    SendOnlineState();
                }
                else
                {
                    SetOutputValidity(OutputValidity.OutputInvalid, true);
                }
            }
        }

        private void Device_SettingsChanged(object o, SettingsEventArgs e)
        {
            if (e.Settings is DeviceSettings settings)
            {
                // The settings only trigger the resend; the value sent is read from
                // DeviceDriver.IsOnline, not from these settings.
                if (settings.IsOnline.HasValue)
                {
                    SendOnlineState();
                }
            }
        }

        private void SendOnlineState()
        {
            // ?? binds tighter than ?:, so this is (IsOnline ?? false) ? On : Off; with no driver
            // attached, IsOnline is null, which falls to false and sends Off.
            SendToDisplays(DeviceDriver?.IsOnline ?? false ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public class Factory : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int regular)
            {
                return new DeviceIsOnlineAssignerFunction(regularity, regular);
            }
        }
    }
}
