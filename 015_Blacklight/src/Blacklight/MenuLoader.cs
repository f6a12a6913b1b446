/*
 * Immutable generic pair of a device type and a ports value, with value equality, matching hash
 * codes and a readable string form, so it can serve as a dictionary key or in set comparisons.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Sscp.Ids;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal sealed class MenuLoader<TDeviceType, TPorts>
    {
        private readonly TDeviceType deviceTypeField;

        private readonly TPorts portsField;

        public MenuLoader(TDeviceType deviceType, TPorts ports)
        {
            this.deviceTypeField = deviceType;
            this.portsField = ports;
        }

        public TDeviceType deviceType
        {
            get
            {
                return this.deviceTypeField;
            }
        }

        public TPorts ports
        {
            get
            {
                return this.portsField;
            }
        }

        public override bool Equals(object value)
        {
            MenuLoader<TDeviceType, TPorts> other = value as MenuLoader<TDeviceType, TPorts>;
            // Equal only to another MenuLoader with the same type arguments whose two components
            // are equal under their default comparers. Null or any other type gives false.
            return other != null && EqualityComparer<TDeviceType>.Default.Equals(this.deviceTypeField, other.deviceTypeField) && EqualityComparer<TPorts>.Default.Equals(this.portsField, other.portsField);
        }

        public override int GetHashCode()
        {
            // Combines both component hashes with a fixed seed and multiplier so that equal pairs
            // hash equally. The unchecked is needed because the constant product overflows int,
            // which would not compile as a checked constant.
            return (unchecked(338916648 * -1521134295) + EqualityComparer<TDeviceType>.Default.GetHashCode(this.deviceTypeField)) * -1521134295 + EqualityComparer<TPorts>.Default.GetHashCode(this.portsField);
        }

        public override string ToString()
        {
            return string.Format(null, "{{ deviceType = {0}, ports = {1} }}", new object[]
            {
                this.deviceType,
                this.ports
            });
        }
    }
}
