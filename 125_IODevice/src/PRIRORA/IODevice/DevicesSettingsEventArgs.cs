/*
 * Event data carrying device settings; the getter hands out a shallow clone, so callers who
 * replace elements leave the stored array unchanged.
 */
namespace PRIRORA.IODevice;

using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.IODevice;

[DataContract]
public class DevicesSettingsEventArgs : EventArgs {
    [DataMember] private readonly DeviceSettings[] m_deviceSettings;
    public DevicesSettingsEventArgs(DeviceSettings[] deviceSettings) {
        m_deviceSettings = deviceSettings;
    }

    public DeviceSettings[] DevicesSettings => (DeviceSettings[])m_deviceSettings.Clone();
}
