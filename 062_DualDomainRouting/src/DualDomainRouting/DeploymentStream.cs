/*
 * Holds an immutable pair of a tdm value and a Dante value, set once in the constructor and
 * exposed through read-only properties. Two pairs are equal when both components match under each
 * type's default equality comparer, and the hash code is built from the same comparers so equal
 * pairs hash alike.
 */
namespace DualDomainRouting
{
    /// <summary>
    /// Simple tuple.
    /// </summary>
    /// <typeparam name="T0">The type of the tdm item.</typeparam>
    /// <typeparam name="T1">The type of the Dante item.</typeparam>
    internal sealed class DeploymentStream<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 tdmValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 danteValue;

        [System.Diagnostics.DebuggerHidden]
        public DeploymentStream(T0 tdm, T1 dante)
        {
            this.tdmValue = tdm;
            this.danteValue = dante;
        }

        public T0 tdm
        {
            get { return tdmValue; }
        }

        public T1 dante
        {
            get { return danteValue; }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            var other =
                value as DeploymentStream<T0, T1>;
            // Any non-pair, null, or pair with different type arguments fails the cast and
            // compares unequal.
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(tdmValue, other.tdmValue) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(danteValue, other.danteValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
                // Each component hash is folded in with a multiply-add; unchecked lets the
                // arithmetic wrap on overflow instead of throwing.
                return ((167596957 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(tdmValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(danteValue));
            }
        }

        #region ToString

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null component is passed as a null argument, which string.Format renders as empty
            // text.
            return string.Format(null, "{{ tdm = {0}, dante = {1} }}", tdmValue == null ? null : tdmValue.ToString(), danteValue == null ? null : danteValue.ToString());
        }

        #endregion

    }

}
