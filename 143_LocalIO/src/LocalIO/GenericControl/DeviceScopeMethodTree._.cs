/*
 * Holds an immutable pair of two values, exposed as slot and adc, with value equality. Equals
 * compares both fields with the default equality comparers, GetHashCode mixes the two component
 * hashes with fixed multipliers, and ToString prints both. EditorInfoMethodTree uses it to zip ADC
 * control slots with card inputs.
 */
namespace LocalIO.GenericControl
{
    internal sealed class DeviceScopeMethodTree<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 outputCollection;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 childWrapper;

        [System.Diagnostics.DebuggerHidden]
        public DeviceScopeMethodTree(T0 outputCollection, T1 childWrapper)
        {
            this.outputCollection = outputCollection;
            this.childWrapper = childWrapper;
        }

        public T0 slot
        {
            get
            {
                return outputCollection;
            }
        }

        public T1 adc
        {
            get
            {
                return childWrapper;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null or differently typed argument makes the as-cast give null, so Equals returns
            // false.
            var tupledValue = value as DeviceScopeMethodTree<T0, T1>;

            return tupledValue != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(outputCollection, tupledValue.outputCollection)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(childWrapper, tupledValue.childWrapper);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal pairs give equal hashes because each component is hashed by the same default
            // comparer; a null component hashes to zero there rather than throwing.
            return (
                    unchecked(-1616834080 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(outputCollection))
                ) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(childWrapper);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null format provider means the current culture, and the doubled braces print
            // literal braces, giving for example { slot = a, adc = b }.
            return string.Format(default(System.IFormatProvider), "{{ slot = {0}, adc = {1} }}", outputCollection, childWrapper);
        }
    }
}
