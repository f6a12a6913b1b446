/*
 * Holds two values of arbitrary types as an immutable pair, fixed at construction and exposed
 * through read-only properties. Equals and GetHashCode both use only these two fields with the
 * default comparers, so equal pairs hash alike and can serve as dictionary or set keys. ToString
 * renders both values in a brace-delimited form.
 */
using System.Text;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Sealed so that Equals, which checks for exactly this type, stays symmetric.
    /// </summary>
    internal sealed class SymbolHelperRegistryTree<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 displayNum;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 regular;

        [System.Diagnostics.DebuggerHidden]
        public SymbolHelperRegistryTree(T0 displayNum, T1 regular)
        {
            this.displayNum = displayNum;
            this.regular = regular;
        }

        public T0 DisplayNum
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.displayNum;
            }
        }

        public T1 Regular
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.regular;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append("{ DisplayNum = ");
            // A null value appends nothing here, so (null, 5) prints "{ DisplayNum = , Regular = 5
            // }".
            result.Append(this.displayNum);
            result.Append(", Regular = ");
            result.Append(this.regular);
            result.Append(" }");
            return result.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or a pair with other type arguments fails this cast, giving false.
            var result = value as SymbolHelperRegistryTree<T0, T1>;
            return result != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.displayNum, result.displayNum) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.regular, result.regular);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the three-value holder's, and each field is folded in order,
            // so (a, b) and (b, a) usually hash differently.
            int result = -1614346183;
            result = -1521134295 * result + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.displayNum);
            result = -1521134295 * result + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.regular);
            return result;
        }
    }
}
