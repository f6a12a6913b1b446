/*
 * Holds two read-only values of any types, set once by the constructor and exposed through
 * getters, with value equality: instances are equal only when both components match under each
 * type's default comparer, and equal instances hash alike.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GpiIO
{
    internal sealed class BitmapTokenDirectoryManager<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 gpioValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 pinIsSetValue;

        [DebuggerHidden]
        public BitmapTokenDirectoryManager(T0 gpio, T1 pinIsSet)
        {
            this.gpioValue = gpio;
            this.pinIsSetValue = pinIsSet;
        }

        public T0 gpio { get => gpioValue;}

        public T1 pinIsSet { get => pinIsSetValue;}

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Null, or an instance with different type arguments, fails the type test and compares
            // unequal.
            return value is BitmapTokenDirectoryManager<T0, T1> e && EqualityComparer<T0>.Default.Equals(gpioValue, e.gpioValue) && EqualityComparer<T1>.Default.Equals(pinIsSetValue, e.pinIsSetValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiplies by -1521134295 before adding each component's hash, so swapping the two
            // values changes the result.
            return (unchecked(-2022298252 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(gpioValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(pinIsSetValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literally and a null component prints empty, e.g. "{ gpio = 3,
            // pinIsSet =  }".
            return string.Format((System.IFormatProvider)null, "{{ gpio = {0}, pinIsSet = {1} }}", gpioValue?.ToString(), pinIsSetValue?.ToString());
        }
    }
}
