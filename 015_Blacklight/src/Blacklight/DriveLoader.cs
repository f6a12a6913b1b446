/*
 * Immutable generic pair of a device-type value and a ports value with value semantics: two
 * instances are equal when both components are equal under their default comparers, and equal
 * instances get equal hash codes.
 */
using System;
using System.Collections.Generic;

namespace Blacklight
{
    internal sealed class DriveLoader<T0, T1>
    {
        private readonly T0 deviceTypeValue;
        private readonly T1 portsValue;

        public DriveLoader(T0 deviceType, T1 ports) {
            this.deviceTypeValue = deviceType;
            this.portsValue = ports;
        }

        public T0 deviceType {
            get {
                return deviceTypeValue;
            }
        }

        public T1 ports {
            get {
                return portsValue;
            }
        }

        public override bool Equals(object value) {
            DriveLoader<T0, T1> other = value as DriveLoader<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(deviceTypeValue, other.deviceTypeValue) && EqualityComparer<T1>.Default.Equals(portsValue, other.portsValue);
        }

        /// <summary>
        /// Combines both component hashes with fixed multipliers; a null component contributes 0.
        /// </summary>
        public override int GetHashCode() {
            return (unchecked(338916648 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(deviceTypeValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(portsValue);
        }

        public override string ToString() {
            // Double braces print literal braces, and a null component prints as empty text, e.g.
            // { deviceType = X, ports = }.
            return string.Format(null, "{{ deviceType = {0}, ports = {1} }}", new object[]
            {
                deviceTypeValue?.ToString(),
                portsValue?.ToString()
            });
        }
    }
}
