/*
 * Holds three values of arbitrary types as an immutable unit, set once in the constructor and read
 * back through matching read-only properties. Equality and hashing are value-based over all three
 * fields, so two instances with equal contents behave as the same key in dictionaries and sets.
 * ToString prints the three values in a fixed brace-delimited format.
 */
using System.Text;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Sealed, so the exact-type cast in Equals cannot be fooled by a subclass adding state.
    /// </summary>
    internal sealed class ActivatorServiceRegistryTree<T0, T1, T2>
    {
        /// <summary>
        /// Fields are hidden from debugger windows so only the properties show up when inspecting
        /// an instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 typeDataValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 canMakeValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 numBlocksValue;

        [System.Diagnostics.DebuggerHidden]
        public ActivatorServiceRegistryTree(T0 typeData, T1 canMake, T2 numBlocks)
        {
            this.typeDataValue = typeData;
            this.canMakeValue = canMake;
            this.numBlocksValue = numBlocks;
        }

        public T0 typeData
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.typeDataValue;
            }
        }

        public T1 canMake
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.canMakeValue;
            }
        }

        public T2 numBlocks
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.numBlocksValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append("{ typeData = ");
            // Each value goes through Append(object), so a null value prints as nothing; for
            // example (null, true, 3) gives "{ typeData = , canMake = True, numBlocks = 3 }".
            result.Append(this.typeDataValue);
            result.Append(", canMake = ");
            result.Append(this.canMakeValue);
            result.Append(", numBlocks = ");
            result.Append(this.numBlocksValue);
            result.Append(" }");
            return result.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The cast yields null for a null argument or any other type, including the same class
            // with different type arguments, and that makes Equals return false.
            var result = value as ActivatorServiceRegistryTree<T0, T1, T2>;
            // The default comparers treat two nulls as equal, and any fields that differ make the
            // comparison fail.
            return result != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.typeDataValue, result.typeDataValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.canMakeValue, result.canMakeValue) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.numBlocksValue, result.numBlocksValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies the running value by a constant before adding the next field's
            // hash, so swapping values between fields changes the result; in an unchecked context
            // the overflow wraps rather than throwing.
            int result = 1519940220;
            result = -1521134295 * result + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.typeDataValue);
            result = -1521134295 * result + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.canMakeValue);
            result = -1521134295 * result + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.numBlocksValue);
            return result;
        }
    }
}
