using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Immutable pair of an output and a component, with value equality over both members.
    /// </summary>
    internal sealed class GroupResolverActivityService<T0, T1>
    {
        #region Properties and Fields

        public T0 output
        {
            get
            {
                return outputValue;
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
        private readonly T0 outputValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 componentValue;
        #pragma warning restore 0169, 0649, 1591

        #endregion

        #region Constructors

        [DebuggerHidden]
        public GroupResolverActivityService(
            T0 outputValue,
            T1 componentValue)
        {
            this.outputValue = outputValue;
            this.componentValue = componentValue;
        }

        #endregion

        #region Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as GroupResolverActivityService<T0, T1>;
            // Equal only to the same closed generic type with equal output and component.
            return other != null &&
                EqualityComparer<T0>.Default.Equals(outputValue, other.outputValue) &&
                EqualityComparer<T1>.Default.Equals(componentValue, other.componentValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiply-and-add hash over both members; overflow wraps without throwing.
            return (unchecked(624679550 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(outputValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(componentValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return "{ output = " + outputValue + ", component = " + componentValue + " }";
        }

        #endregion
    }
}
