/*
 * Sends device settings changes from the view model through the inherited EventAssignerControl.
 * Each public method builds one DeviceSettings entry for a device, wraps it in a single-element
 * DevicesSettingsValueEventArgs and sends it; clearing a device means sending Classification.None.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// The ViewModel for device control.
    /// </summary>
    public class SetDeviceViewModel : AssignerControlViewModel
    {
        public SetDeviceViewModel() : base() { }

        /// <summary>
        /// Returns false without sending anything when no EventAssignerControl is available;
        /// otherwise sends the change and returns true.
        /// </summary>
        public bool SetByClassification(int deviceNumber, Classification classification)
        {
            var eac = EventAssignerControl;
            if (eac == null) return false;

            // deviceNumber is one-based and Index is zero-based, so device 1 is sent as Index 0.
            var ds = new DeviceSettings {
                Classification = classification,
                Index = deviceNumber - 1
            };
            var devs = new[] { ds };
            var vea = new DevicesSettingsValueEventArgs(devs);

            eac.Send(vea);
            return true;
        }

        /// <summary>
        /// Unlike SetByClassification, this reports nothing: when the control is null or not an
        /// EventAssignerControl, the call does nothing.
        /// </summary>
        public void Clear(int deviceNumber)
        {
            if (EventAssignerControl is EventAssignerControl eac) {
                var ds = new DeviceSettings {
                    Classification = Classification.None,
                    Index = deviceNumber - 1
                };
                var devs = new[] { ds };
                var vea = new DevicesSettingsValueEventArgs(devs);

                eac.Send(vea);
            }
        }
    }
}
