/*
 * Event data naming the device driver caught in a name clash; it is set only at construction.
 */
namespace PRIRORA.IODevice;

using System;

public class NameClashEventArgs : EventArgs {

    private DeviceDriverBase target;

    public NameClashEventArgs(DeviceDriverBase target) {
        Target = target;
    }

    public DeviceDriverBase Target {
        get => target;
        private set => target = value;
    }
}
