/*
 * Holds an immutable pair of values, tag and i, with value semantics, so two instances with equal
 * parts compare equal, hash alike and print alike. Both fields are set once in the constructor and
 * only read afterwards, so an instance can act as a dictionary or set key while its parts stay
 * unchanged.
 */
namespace SolraLor.ViewModels
{
    internal sealed class ControlCollectionSymbolSite<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 tagValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 iValue;

        [System.Diagnostics.DebuggerHidden]
        public ControlCollectionSymbolSite(T0 tag, T1 i)
        {
            this.tagValue = tag;
            this.iValue = i;
        }

        public T0 tag
        {
            get
            {
                return tagValue;
            }
        }

        public T1 i
        {
            get
            {
                return iValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for null input or any other type, including this class with
            // other type arguments, so Equals then returns false.
            ControlCollectionSymbolSite<T0, T1> other = value as ControlCollectionSymbolSite<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(tagValue, other.tagValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(iValue, other.iValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds the seed, then each part's default-comparer hash in turn, so parts equal under
            // Equals yield equal hashes.
            return (unchecked(1202560841 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(tagValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(iValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string first = tagValue != null ? tagValue.ToString() : null;
            string second = iValue != null ? iValue.ToString() : null;
            // A null part fills its slot with nothing, e.g. tag null and i 3 give "{ tag = , i = 3
            // }".
            return string.Format((System.IFormatProvider)null, "{{ tag = {0}, i = {1} }}", first, second);
        }
    }
}
