/*
 * Pairs an inputs value with an outputs value in an immutable object whose equality, hash and text
 * form depend only on those two values. Nothing writes the fields after construction, so the hash
 * stays stable for the instance's lifetime as long as the referenced parts do not change their own
 * equality.
 */
namespace SolraLor.ViewModels
{
    internal sealed class TreeNodeAttributeSymbolSite<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 inputsValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 outputsValue;

        [System.Diagnostics.DebuggerHidden]
        public TreeNodeAttributeSymbolSite(T0 inputs, T1 outputs)
        {
            this.inputsValue = inputs;
            this.outputsValue = outputs;
        }

        public T0 inputs
        {
            get
            {
                return inputsValue;
            }
        }

        public T1 outputs
        {
            get
            {
                return outputsValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Returns false for null or for any object that is not this exact closed generic type.
            TreeNodeAttributeSymbolSite<T0, T1> other = value as TreeNodeAttributeSymbolSite<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(inputsValue, other.inputsValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(outputsValue, other.outputsValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the seed, then inputs, then outputs, each step multiplying by the same
            // constant; the constant product itself is folded in unchecked so it may wrap.
            return (unchecked(1876255155 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(inputsValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(outputsValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string first = inputsValue != null ? inputsValue.ToString() : null;
            string second = outputsValue != null ? outputsValue.ToString() : null;
            // Each null part prints as empty, e.g. inputs null and outputs 2 give "{ inputs = ,
            // outputs = 2 }".
            return string.Format((System.IFormatProvider)null, "{{ inputs = {0}, outputs = {1} }}", first, second);
        }
    }
}
