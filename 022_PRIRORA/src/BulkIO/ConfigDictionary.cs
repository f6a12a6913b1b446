/*
 * Holds an immutable pair of two generically typed values, read back through hostDomain and
 * deviceChannel, and compares pairs by value. Equality requires the same closed generic type and
 * equal components under each type's default comparer, and GetHashCode mixes those same components
 * so equal pairs share a hash.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace BulkIO
{
    /// <summary>
    /// A tuple-like class for holding two values.
    /// </summary>
    internal sealed class ConfigDictionary<T0, T1>
    {
        #region Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ConfigDictionary(T0 xCellNumber, T1 yCellNumber)
        {
            this.xCellNumber = xCellNumber;
            this.yCellNumber = yCellNumber;
        }

        #endregion

        #region Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 xCellNumber;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 yCellNumber;

        #endregion

        #region Properties

        /// <summary>
        /// The first value.
        /// </summary>
        public T0 hostDomain
        {
            get { return xCellNumber; }
        }

        /// <summary>
        /// The second value.
        /// </summary>
        public T1 deviceChannel
        {
            get { return yCellNumber; }
        }

        #endregion

        #region Overrides

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or an object of another type, including another ConfigDictionary
            // instantiation, makes the cast null and the result false.
            var tuple = value as ConfigDictionary<T0, T1>;
            return tuple != null &&
                   EqualityComparer<T0>.Default.Equals(xCellNumber, tuple.xCellNumber) &&
                   EqualityComparer<T1>.Default.Equals(yCellNumber, tuple.yCellNumber);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is multiplied by the constant and each component hash is folded in by
            // multiply-then-add. The unchecked wrapper lets the constant seed product wrap instead
            // of failing to compile.
            return (unchecked(1564244967 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(xCellNumber)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(yCellNumber);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // The escaped braces appear literally, so hostDomain 1 and deviceChannel 4 print as {
            // hostDomain = 1, deviceChannel = 4 }.
            return String.Format(null, "{{ hostDomain = {0}, deviceChannel = {1} }}", xCellNumber, yCellNumber);
        }

        #endregion
    }
}
