/*
 * Immutable pair with value-based equality, hashing and formatting. Equals and GetHashCode both
 * use the default comparers for T0 and T1, so two pairs that are equal also hash equally.
 */
using System;
using System.Collections.Generic;

namespace UIFramework.Assigner
{
    internal sealed class SolutionStackMemoryResolver<T0, T1> {
        public SolutionStackMemoryResolver(T0 vm, T1 n) {
            this.vm = vm;
            this.n = n;
        }
        public T0 vm {
            get; private set;
        }
        public T1 n {
            get; private set;
        }

        /// <summary>
        /// The class is sealed, so the as-cast is enough to match the exact type. A null or foreign
        /// object gives false.
        /// </summary>
        public override bool Equals(object value) {
            var other = value as SolutionStackMemoryResolver<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(vm, other.vm)
                && EqualityComparer<T1>.Default.Equals(n, other.n);
        }

        /// <summary>
        /// Both members are set only in the constructor, so the hash stays fixed while the pair is
        /// used as a key. unchecked lets the multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hash = 1397949351;
                hash = hash * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(vm);
                hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(n);
                return hash;
            }
        }

        /// <summary>
        /// Doubled braces print as literal braces, and a null member formats as empty. For example,
        /// vm=3 and n=null give "{ vm = 3, n =  }".
        /// </summary>
        public override string ToString() {
            return string.Format((IFormatProvider)null, "{{ vm = {0}, n = {1} }}",
                vm != null ? vm.ToString() : null,
                n != null ? n.ToString() : null);
        }
    }
}
