/*
 * Pairs a value exposed as io with a value exposed as name, both read-only after construction.
 * Equality and hashing compare the two values with their default equality comparers, and ToString
 * prints both.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.LocalIO
{
    internal sealed class FormStackActivityService<T0, T1>
    {
        #region Properties and Fields

        /// <summary>
        /// Read-only view of the first value; the property has no setter.
        /// </summary>
        public T0 io
        {
            get
            {
                return ioValue;
            }
        }

        public T1 name
        {
            get
            {
                return nameValue;
            }
        }

        #pragma warning disable 0169, 0649, 1591
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 ioValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;
        #pragma warning restore 0169, 0649, 1591

        #endregion

        #region Constructors

        [DebuggerHidden]
        public FormStackActivityService(
            T0 ioValue,
            T1 nameValue)
        {
            this.ioValue = ioValue;
            this.nameValue = nameValue;
        }

        #endregion

        #region Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The cast yields null for null or a different type, which makes Equals return false
            // without comparing values.
            var other = value as FormStackActivityService<T0, T1>;
            return other != null &&
                EqualityComparer<T0>.Default.Equals(ioValue, other.ioValue) &&
                EqualityComparer<T1>.Default.Equals(nameValue, other.nameValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes the fixed seed, then the io hash, then the name hash, so the same two values
            // in reverse order usually give a different hash. Equal pairs hash alike because the
            // comparers match those in Equals.
            return (unchecked(-1260742051 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(ioValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(nameValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null values become empty text in the concatenation, so this still works on null.
            return "{ io = " + ioValue + ", name = " + nameValue + " }";
        }

        #endregion
    }
}
