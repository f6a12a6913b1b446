/*
 * Exposes an attached device driver's name as a string function that can both display it and
 * rename the driver. Assigning DeviceDriver moves the NameChanged subscription to the new driver,
 * sets validity from whether a name is available, and sends the current name. Text input renames
 * the driver, applies the rename to the remote device and echoes the result. The WithDevice
 * helpers copy _device into a local once, so each callback works on a single driver even if the
 * field is reassigned during the call.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public class DeviceNameAssignerFunction : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase _device;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(DeviceNameAssignerFunction), SourceLevels.Information) ;
        
        public DeviceNameAssignerFunction(FunctionId id) :
            base(id, DisplayAs.DisplayAsString, null, InputValidity.InputInvalid, OutputValidity.OutputInvalid)
        {
        }

        public DeviceDriverBase DeviceDriver
        {
            get => _device;
            set
            {
                if (value == _device) return;
                // Unsubscribing happens before _device changes, so the handler is removed from the
                // old driver, not the new one.
                WithDevice(Unsubscribe);

                _device = value;

                WithDevice(Subscribe);

                UpdateValidity();

                RefreshDisplayedName();
            }
        }

        /// <summary>
        /// With no driver attached, this yields default(string), which is null; a driver whose Name
        /// is null gives the same result.
        /// </summary>
        private string DeviceName => WithDevice(i => i.Name);

        private TFunc WithDevice<TFunc>(Func<DeviceDriverBase, TFunc> func)
        {
            var device = _device;
            return device != null ? func(device) : default(TFunc);
        }

        private void WithDevice(Action<DeviceDriverBase> e)
        {
            var device = _device;
            if (device != null)
                e(device);
        }

        /// <summary>
        /// Input other than text is ignored, as is text arriving while no driver is attached.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (!(e is TextValueEventArgs txt)) return;

            WithDevice(i =>
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "Renaming device driver's name from {0} to {1}", i.Name, txt.TxtValue);

                var oldName = i.Name;

                i.Name = txt.TxtValue;

                // The name is read back from the driver rather than taken from the input, so the
                // comparison and the echo use whatever the driver holds after the assignment.
                var newName = i.Name;

                // If the name is unchanged, the remote device is not touched and nothing is sent
                // to displays.
                if (newName.Equals(oldName)) return newName;

                i.ApplyNameToRemoteDevice(newName, oldName);

                SendToDisplays(new TextValueEventArgs(newName));

                return newName;

            });
        }

        private void UpdateValidity()
        {
            // Input and output are valid only while a driver with a non-null name is attached.
            if (DeviceName != null)
            {
                SetInputValidity(InputValidity.InputValid, false);
                SetOutputValidity(OutputValidity.OutputValid, false);
            }
            else
            {
                SetInputValidity(InputValidity.InputInvalid, false);
                SetOutputValidity(OutputValidity.OutputInvalid, false);
            }

            PrepareAgain();
        }

        private void RefreshDisplayedName()
        {
            // Sends nothing when no driver is attached, so displays keep their last value.
            WithDevice(DisplayName);
        }

        private void Device_NameChanged(object sender, EventArgs e)
        {
            RefreshDisplayedName();
        }

        private void Unsubscribe(DeviceDriverBase device)
        {
            device.NameChanged -= Device_NameChanged;
        }

        private void Subscribe(DeviceDriverBase device)
        {
            device.NameChanged += Device_NameChanged;
        }

        private void DisplayName(DeviceDriverBase d)
        {
            SendToDisplays(new TextValueEventArgs(d.Name));
        }

        public class Factory : IBuildsDeviceControlComponent
        {
            private const string FunctionName = "DeviceName";

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
                int regular)
            {
                // Every component built here uses index 0 under the name DeviceName.
                return new DeviceNameAssignerFunction(new FunctionId(FunctionName, regularity, regular, 0));
            }
        }
    }
}
