/*
 * Holds two values, exposed as componentNumber and name, in read-only fields. Equality and hashing
 * compare both values with their default comparers. ConnectionFactoryActivityService uses it with
 * a ushort number and a string label to carry each component's number and label from CreateLabel
 * to CreateComponent.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.LocalIO
{
    internal sealed class StoreInfoActivityService<T0, T1>
    {
        #region Properties and Fields

        /// <summary>
        /// Read-only view of the first value; a ushort component number in the shown usage.
        /// </summary>
        public T0 componentNumber
        {
            get
            {
                return componentNumberValue;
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
        private readonly T0 componentNumberValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;
        #pragma warning restore 0169, 0649, 1591

        #endregion

        #region Constructors

        [DebuggerHidden]
        public StoreInfoActivityService(
            T0 componentNumberValue,
            T1 nameValue)
        {
            this.componentNumberValue = componentNumberValue;
            this.nameValue = nameValue;
        }

        #endregion

        #region Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or any other type fails the cast and returns false; otherwise both
            // values must match.
            var other = value as StoreInfoActivityService<T0, T1>;
            return other != null &&
                EqualityComparer<T0>.Default.Equals(componentNumberValue, other.componentNumberValue) &&
                EqualityComparer<T1>.Default.Equals(nameValue, other.nameValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines a fixed seed with both values' hashes by multiply-add, using the same
            // comparers as Equals, so equal instances always hash alike.
            return (unchecked(-1153445195 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(componentNumberValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(nameValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Builds a readable form such as "{ componentNumber = 1, name = ... }"; a null value
            // prints as empty text.
            return "{ componentNumber = " + componentNumberValue + ", name = " + nameValue + " }";
        }

        #endregion
    }
}
