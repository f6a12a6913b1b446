/*
 * Holds an immutable pair of values of two generic types, exposed read-only as portRange and port,
 * with value equality. Two instances are equal only when both components match under each type's
 * default equality comparer. The hash is built from the same two components, so equal pairs always
 * hash alike.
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
    internal sealed class AssemblySettings<T0, T1>
    {
        #region Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public AssemblySettings(T0 xCellNumber, T1 yCellNumber)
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
        public T0 portRange
        {
            get { return xCellNumber; }
        }

        /// <summary>
        /// The second value.
        /// </summary>
        public T1 port
        {
            get { return yCellNumber; }
        }

        #endregion

        #region Overrides

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or for any other type, including a pair
            // with different type arguments, so Equals returns false in those cases.
            var tuple = value as AssemblySettings<T0, T1>;
            return tuple != null &&
                   EqualityComparer<T0>.Default.Equals(xCellNumber, tuple.xCellNumber) &&
                   EqualityComparer<T1>.Default.Equals(yCellNumber, tuple.yCellNumber);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiply-and-add combines a fixed seed with each component's hash. The seed product
            // needs unchecked because the constant overflows int when evaluated at compile time.
            return (unchecked(-814176117 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(xCellNumber)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(yCellNumber);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print literal braces, so a pair of 3 and 7 formats as { portRange
            // = 3, port = 7 }. A null format provider means the current culture is used.
            return String.Format(null, "{{ portRange = {0}, port = {1} }}", xCellNumber, yCellNumber);
        }

        #endregion
    }
}
