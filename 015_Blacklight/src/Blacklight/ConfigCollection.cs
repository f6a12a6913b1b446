/*
 * Immutable pair of a device type and a ports value. Two instances compare equal when both
 * components are equal under their default equality comparers, and the hash and text form are
 * built from both components.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class ConfigCollection<TDeviceType, TPorts>
    {
        /// <summary>
        /// The backing fields are hidden from debugger views, leaving only the deviceType and ports
        /// properties visible.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TDeviceType deviceTypeValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TPorts portsValue;

        [DebuggerHidden]
        public ConfigCollection(TDeviceType deviceType, TPorts ports)
        {
            deviceTypeValue = deviceType;
            portsValue = ports;
        }

        public TDeviceType deviceType
        {
            [DebuggerHidden]
            get
            {
                return deviceTypeValue;
            }
        }

        public TPorts ports
        {
            [DebuggerHidden]
            get
            {
                return portsValue;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Returns false for null or any other type, including a ConfigCollection with
            // different type arguments, because the as-cast yields null.
            var other = value as ConfigCollection<TDeviceType, TPorts>;
            return other != null &&
                   EqualityComparer<TDeviceType>.Default.Equals(deviceTypeValue, other.deviceTypeValue) &&
                   EqualityComparer<TPorts>.Default.Equals(portsValue, other.portsValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiply-and-add combine: the seed times the multiplier, plus the device-type hash,
            // times the multiplier again, plus the ports hash. A null component adds 0.
            return ((unchecked(338916648*-1521134295) + EqualityComparer<TDeviceType>.Default.GetHashCode(deviceTypeValue))*
                    -1521134295) + EqualityComparer<TPorts>.Default.GetHashCode(portsValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ deviceType = {0}, ports = {1} }}", deviceTypeValue, portsValue);
        }
    }
}
