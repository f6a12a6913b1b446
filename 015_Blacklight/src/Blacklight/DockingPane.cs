/*
 * Immutable pair of a device type and a ports value, with equality, hashing and formatting based
 * on both elements. Two instances are equal only when both elements are equal under their default
 * equality comparers.
 */
#region Using Directives

using JetBrains.Annotations;
using System;
using System.Diagnostics;

#endregion

namespace Blacklight
{
    internal sealed class DockingPane<TDeviceType, Ports>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TDeviceType _deviceType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Ports _ports;

        [DebuggerHidden]
        public DockingPane(TDeviceType deviceType, Ports ports)
        {
            _deviceType = deviceType;
            _ports = ports;
        }

        public TDeviceType deviceType { get { return _deviceType; } }

        public Ports ports { get { return _ports; } }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast rejects null and any other type, including other instantiations of this
            // generic class.
            var other = value as DockingPane<TDeviceType, Ports>;
            return other != null
                   && System.Collections.Generic.EqualityComparer<TDeviceType>.Default.Equals(_deviceType, other._deviceType)
                   && System.Collections.Generic.EqualityComparer<Ports>.Default.Equals(_ports, other._ports);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each element's hash is folded in with a multiply-and-add, so pairs that Equals
            // treats as equal get equal hashes.
            var hashCode = unchecked(338916648 * -1521134295) + System.Collections.Generic.EqualityComparer<TDeviceType>.Default.GetHashCode(_deviceType);
            return ((hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<Ports>.Default.GetHashCode(_ports));
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null element is formatted as empty text between its label and the following
            // separator.
            return string.Format(null, "{{ deviceType = {0}, ports = {1} }}", new object[] { _deviceType != null ? _deviceType.ToString() : null, _ports != null ? _ports.ToString() : null });
        }
    }
}
