/*
 * Holds two read-only values and gives the pair value semantics. Equality and hashing each combine
 * the default comparer result for both values, and ToString prints both.
 */
using System.Collections.Generic;

namespace UIFramework.Assigner
{
    internal sealed class ActivityListDatabaseEditor<T0, T1>
    {
        public T0 vm { get; }

        public T1 n { get; }

        public ActivityListDatabaseEditor(T0 vm, T1 n)
        {
            this.vm = vm;
            this.n = n;
        }

        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or any other type, including a different
            // closed generic of this class, so those compare unequal.
            var other = value as ActivityListDatabaseEditor<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(vm, other.vm)
                && EqualityComparer<T1>.Default.Equals(n, other.n);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-add steps wrap around instead of throwing if the project
            // is built with overflow checking.
            unchecked
            {
                int hash = 1812331539 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(vm);
                return hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(n);
            }
        }

        public override string ToString()
        {
            // A null value formats as empty text, and the doubled braces print as literal braces.
            return string.Format(null, "{{ vm = {0}, n = {1} }}", vm?.ToString(), n?.ToString());
        }
    }
}
