using System;
using System.Collections.Generic;

namespace Blacklight
{
    /// <summary>
    /// Pairs a configured device type with its matching ports.
    /// </summary>
    internal sealed class DockingPaneList<TDeviceType, TPorts>
    {
        /// <summary>
        /// Both fields are set only in the constructor, so equality and hash stay stable for the
        /// instance's lifetime.
        /// </summary>
        private readonly TDeviceType _deviceType;
        private readonly TPorts _ports;

        /// <summary>
        /// Creates a new instance of <see cref="DockingPaneList{TDeviceType,TPorts}"/>.
        /// </summary>
        /// <param name="deviceType">
        /// The configured device type.
        /// </param>
        /// <param name="ports">
        /// The matching ports.
        /// </param>
        public DockingPaneList(TDeviceType deviceType, TPorts ports)
        {
            _deviceType = deviceType;
            _ports = ports;
        }

        /// <summary>
        /// The configured device type.
        /// </summary>
        public TDeviceType deviceType
        {
            get
            {
                return _deviceType;
            }
        }

        /// <summary>
        /// The matching ports.
        /// </summary>
        public TPorts ports
        {
            get
            {
                return _ports;
            }
        }

        /// <summary>
        /// Value equality over both members, using the default comparers so null members compare
        /// equal to null.
        /// </summary>
        public override bool Equals(object value)
        {
            var other = value as DockingPaneList<TDeviceType, TPorts>;

            return other != null
                   && EqualityComparer<TDeviceType>.Default.Equals(_deviceType, other._deviceType)
                   && EqualityComparer<TPorts>.Default.Equals(_ports, other._ports);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-add wrap instead of throwing on overflow; the constants
            // only spread the bits.
            unchecked
            {
                var hash = 338916648 * -1521134295 + EqualityComparer<TDeviceType>.Default.GetHashCode(_deviceType);
                return hash * -1521134295 + EqualityComparer<TPorts>.Default.GetHashCode(_ports);
            }
        }

        public override string ToString()
        {
            // Null members print as empty; the null format provider uses the current culture.
            return string.Format((IFormatProvider)null,
                                 "{{ deviceType = {0}, ports = {1} }}",
                                 _deviceType == null ? null : _deviceType.ToString(),
                                 _ports == null ? null : _ports.ToString());
        }
    }
}
