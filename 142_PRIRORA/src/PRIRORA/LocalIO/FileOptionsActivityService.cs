/*
 * Holds two values, exposed as input and component, in read-only fields set once by the
 * constructor. Two instances are equal when both values match under the default equality
 * comparers. The hash code and the text form are built from the same two values.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.LocalIO
{
    internal sealed class FileOptionsActivityService<T0, T1>
    {
        #region Properties and Fields

        public T0 input
        {
            get
            {
                return inputValue;
            }
        }

        public T1 component
        {
            get
            {
                return componentValue;
            }
        }

        #pragma warning disable 0169, 0649, 1591
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 inputValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 componentValue;
        #pragma warning restore 0169, 0649, 1591

        #endregion

        #region Constructors

        [DebuggerHidden]
        public FileOptionsActivityService(
            T0 inputValue,
            T1 componentValue)
        {
            this.inputValue = inputValue;
            this.componentValue = componentValue;
        }

        #endregion

        #region Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null or any other type, so such a value is never equal.
            var other = value as FileOptionsActivityService<T0, T1>;
            return other != null &&
                EqualityComparer<T0>.Default.Equals(inputValue, other.inputValue) &&
                EqualityComparer<T1>.Default.Equals(componentValue, other.componentValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each value's hash is folded in by multiplying and adding to a fixed seed. Equal
            // pairs get equal hashes because this uses the same default comparers as Equals, and
            // these comparers also accept null values.
            return (unchecked(-1892794519 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(inputValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(componentValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // String concatenation turns a null value into empty text, so this does not throw on
            // null.
            return "{ input = " + inputValue + ", component = " + componentValue + " }";
        }

        #endregion
    }
}
