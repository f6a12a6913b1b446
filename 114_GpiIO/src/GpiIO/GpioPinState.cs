using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Provides a lightweight data structure for combining two related pieces of information where the names didn't
    /// necessary match.
    /// </summary>
    /// <typeparam name="T0">The type of the value stored in the <see cref="gpio"/> field.</typeparam>
    /// <typeparam name="T1">The type of the value stored in the <see cref="pinIsSet"/> field.</typeparam>
    internal sealed class GpioPinState<T0, T1>
    {
        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 gpioValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 pinIsSetValue;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioPinState{T0, T1}"/> class using the specified
        /// values.
        /// </summary>
        /// <param name="gpioValue">The value to store in the <see cref="gpio"/> field.</param>
        /// <param name="pinIsSetValue">The value to store in the <see cref="pinIsSet"/> field.</param>
        [DebuggerHidden]
        public GpioPinState(T0 gpioValue, T1 pinIsSetValue)
        {
            // Both fields are readonly and set only here, so equality and the hash code stay the
            // same for the life of the instance.
            this.gpioValue = gpioValue;
            this.pinIsSetValue = pinIsSetValue;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <typeparamref name="T0"/> value stored in this data structure.
        /// </summary>
        public T0 gpio
        {
            get
            {
                return gpioValue;
            }
        }

        /// <summary>
        /// Gets the <typeparamref name="T1"/> value stored in this data structure.
        /// </summary>
        public T1 pinIsSet
        {
            get
            {
                return pinIsSetValue;
            }
        }

        #endregion

        #region Public Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or one of another type makes the cast give null, and Equals then
            // returns false. A subclass cannot pass it, because the class is sealed.
            GpioPinState<T0, T1> structure = value as GpioPinState<T0, T1>;
            return structure != null
                && EqualityComparer<T0>.Default.Equals(gpioValue, structure.gpioValue)
                && EqualityComparer<T1>.Default.Equals(pinIsSetValue, structure.pinIsSetValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two component hashes in a fixed order, so swapping the values gives a
            // different hash. The unchecked context lets the multiply-and-add wrap around on
            // overflow instead of throwing.
            return (unchecked(-2022298252 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(gpioValue))) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(pinIsSetValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null component is formatted as empty text, so a pair with no pin prints as "{ gpio
            // = , pinIsSet = False }". The doubled braces print as literal braces.
            return string.Format(null, "{{ gpio = {0}, pinIsSet = {1} }}", gpioValue != null ? gpioValue.ToString() : null, pinIsSetValue != null ? pinIsSetValue.ToString() : null);
        }

        #endregion
    }
}
