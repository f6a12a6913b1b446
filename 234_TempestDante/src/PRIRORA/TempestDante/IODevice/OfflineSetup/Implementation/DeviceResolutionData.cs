/*
 * Keeps a serializable snapshot of a driver's device id and name so that the same device can be
 * recognised later. ResolveDevice compares a candidate driver with the snapshot and sets a Name
 * flag and an Id flag. Equality and hashing use both strings. This lets a snapshot be compared
 * with the shared Empty instance, whose id and name are both null.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [DataContract]
    public sealed class DeviceResolutionData : IEquatable<DeviceResolutionData>
    {
        public static readonly DeviceResolutionData Empty = new DeviceResolutionData();

        [DataMember(Name = "DeviceId")]
        readonly String m_deviceId;

        [DataMember(Name = "DeviceName")]
        readonly String m_deviceName;


        public DeviceResolutionData(DanteDeviceDriver danteDevice)
        {
            m_deviceId = danteDevice.DeviceId;
            m_deviceName = danteDevice.Name;
        }

        DeviceResolutionData()
        {
        }

        public String DeviceId { get { return m_deviceId; } }

        public String DeviceName { get { return m_deviceName; } }

        public Resolution ResolveDevice(DanteDeviceDriver danteDevice)
        {
            if (Equals(Empty))
            {
                return Resolution.None;
            }

            var result = ResolutionFlags.None;

            if (String.Equals(danteDevice.Name, m_deviceName))
            {
                result |= ResolutionFlags.Name;
            }

            // A snapshot with no id accepts any id. Example: stored id null and name "A",
            // candidate name "B", gives the Id flag alone rather than Indeterminate.
            if (m_deviceId == null || String.Equals(danteDevice.DeviceId, m_deviceId))
            {
                result |= ResolutionFlags.Id;
            }

            // Only when neither flag is set is the result Indeterminate instead of a Resolution
            // built from the flags.
            return result == ResolutionFlags.None ? Resolution.Indeterminate : new Resolution(result);
        }

        #region .Net Object Identity

        public override Int32 GetHashCode()
        {
            unchecked
            {
                return ((m_deviceId != null ? m_deviceId.GetHashCode() : 0)*397) ^ (m_deviceName != null ? m_deviceName.GetHashCode() : 0);
            }
        }

        public override Boolean Equals(Object obj)
        {
            return Equals(obj as DeviceResolutionData);
        }

        public Boolean Equals(DeviceResolutionData other)
        {
            if (other == null)
            {
                return false;
            }
            if (other == this)
            {
                return true;
            }

            return String.Equals(other.DeviceId, m_deviceId) && String.Equals(other.DeviceName, m_deviceName);
        }

        #endregion
    }
}
