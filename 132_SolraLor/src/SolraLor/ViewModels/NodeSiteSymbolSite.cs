/*
 * Stores an index and a domain as a read-only pair with value equality, so it can be compared or
 * used as a hash key by content rather than by reference. The constructor is the only place the
 * fields are written; Equals, GetHashCode and ToString all read both parts through the default
 * comparer for each type argument.
 */
namespace SolraLor.ViewModels
{
    internal sealed class NodeSiteSymbolSite<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 indexValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 domainValue;

        [System.Diagnostics.DebuggerHidden]
        public NodeSiteSymbolSite(T0 index, T1 domain)
        {
            this.indexValue = index;
            this.domainValue = domain;
        }

        public T0 index
        {
            get
            {
                return indexValue;
            }
        }

        public T1 domain
        {
            get
            {
                return domainValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Null, an unrelated type, or this class with different type arguments all fail the
            // cast, and Equals returns false.
            NodeSiteSymbolSite<T0, T1> other = value as NodeSiteSymbolSite<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(indexValue, other.indexValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(domainValue, other.domainValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Index is mixed in before domain, so two instances holding the same values in swapped
            // roles usually hash differently.
            return (unchecked(851734302 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(indexValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(domainValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string first = indexValue != null ? indexValue.ToString() : null;
            string second = domainValue != null ? domainValue.ToString() : null;
            // Doubled braces print as literal braces; a null part is formatted as an empty string,
            // e.g. "{ index = , domain = x }".
            return string.Format((System.IFormatProvider)null, "{{ index = {0}, domain = {1} }}", first, second);
        }
    }
}
