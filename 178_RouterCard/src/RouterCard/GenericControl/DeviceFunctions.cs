using System;

namespace RouterCard.GenericControl
{
    /// <summary>
    /// Pairs a device with the control slots assigned to it.
    /// </summary>
    internal sealed class DeviceFunctions<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 functionsValue;
        /// <summary>
        /// Initializes an instance of the <see cref="DeviceFunctions{T0, T1}" /> class.
        /// </summary>
        /// <param name="device">The value of the device property.</param>
        /// <param name="functions">The value of the functions property.</param>
        [System.Diagnostics.DebuggerHidden]
        public DeviceFunctions(T0 device, T1 functions)
        {
            // Both values are stored as given; a null is kept and compared as null by Equals.
            this.deviceValue = device;
            this.functionsValue = functions;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        public T0 device
        {
            get
            {
                return deviceValue;
            }
        }

        /// <summary>
        /// Gets the functions.
        /// </summary>
        public T1 functions
        {
            get
            {
                return functionsValue;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="value">The object to compare with the current object. </param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality is by value: both fields must match under their types' default comparers,
            // and a null or a different type gives false.
            System.Collections.IEqualityComparer comparer = System.Collections.Generic.EqualityComparer<T0>.Default;
            DeviceFunctions<T0, T1> other;
            // The device is compared through the non-generic comparer on boxed values, which gives
            // the same result as the generic one for the same type.
            return (!object.ReferenceEquals((object)null, other = (value as DeviceFunctions<T0, T1>))) ? (comparer.Equals((object)deviceValue, (object)other.deviceValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(functionsValue, other.functionsValue)) : false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed and multiplier mix both field hashes so equal pairs always hash equally;
            // the unchecked product keeps the constant from overflowing at compile time.
            return (unchecked(-1490406009 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(functionsValue);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, so a pair shows as "{ device = ..., functions =
            // ... }".
            return string.Format((System.IFormatProvider)null, "{{ device = {0}, functions = {1} }}", (object)deviceValue, (object)functionsValue);
        }
    }
}
