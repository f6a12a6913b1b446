using System;
using System.Collections.Generic;

namespace Blacklight
{
    /// <summary>
    /// Stores a pair of values that are compared by value, such as a device type
    /// and its ports. This can also be used as a key in a hashed collection.
    /// </summary>
    /// <typeparam name="Tdevice">
    /// The type of the device type.
    /// </typeparam>
    /// <typeparam name="Tports">
    /// The type of the ports.
    /// </typeparam>
    sealed class ConfigInfo<Tdevice,Tports>
    {
        public Tdevice deviceType
        {
            get
            {
                return _deviceType;
            }
        }
        public Tports ports
        {
            get
            {
                return _ports;
            }
        }

        /// <summary>
        /// Two instances are equal only when both are this exact closed generic type and both parts
        /// match under the default comparers of their types.
        /// </summary>
        public override bool Equals(object value)
        {
            var p = value as ConfigInfo<Tdevice, Tports>;
            return
                p != null &&
                EqualityComparer<Tdevice>.Default.Equals(_deviceType, p._deviceType) &&
                EqualityComparer<Tports>.Default.Equals(_ports, p._ports);
        }

        public override int GetHashCode()
        {
            // Combines the parts the same way Equals compares them, so equal instances always give
            // equal hashes; the unchecked multiply lets the constant wrap.
            return (unchecked(-1569044900 * -1521134295) +
                EqualityComparer<Tdevice>.Default.GetHashCode(_deviceType)) * -1521134295 +
                EqualityComparer<Tports>.Default.GetHashCode(_ports);
        }

        public override string ToString()
        {
            return String.Format("{{ deviceType = {0}, ports = {1} }}", _deviceType, _ports);
        }

        /// <summary>
        /// Null parts are allowed; the default comparers treat two nulls as equal.
        /// </summary>
        public ConfigInfo(Tdevice deviceType, Tports ports)
        {
            this._deviceType = deviceType;
            this._ports = ports;
        }
        readonly Tdevice _deviceType;
        readonly Tports _ports;
    }
}
