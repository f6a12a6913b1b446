using System.Diagnostics;

namespace UIFramework.Assigner
{
    /// <summary>
    /// Implementation of the generic type ConnectionInvokerServerLayout.
    /// </summary>
    /// <typeparam name="T0">the first generic type parameter</typeparam>
    /// <typeparam name="T1">the second generic type parameter</typeparam>
    internal sealed class ConnectionInvokerServerLayout<T0, T1>
    {
        /// <summary>
        /// Hidden in debugger views because the vm and n properties show the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 vmValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 nValue;

        /// <summary>
        /// Initializes a new instance of the ConnectionInvokerServerLayout class.
        /// </summary>
        [DebuggerHidden]
        public ConnectionInvokerServerLayout(T0 vm, T1 n)
        {
            this.vmValue = vm;
            this.nValue = n;
        }

        /// <summary>
        /// Gets a value for the first generic type parameter.
        /// </summary>
        public T0 vm
        {
            [DebuggerHidden]
            get { return this.vmValue; }
        }

        /// <summary>
        /// Gets a value for the second generic type parameter.
        /// </summary>
        public T1 n
        {
            [DebuggerHidden]
            get { return this.nValue; }
        }

        /// <summary>
        /// Returns a string that presents all fields.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("{ vm = ");
            // StringBuilder.Append(object) appends nothing for null, so a null field prints as "{
            // vm = , n = ... }".
            sb.Append(this.vmValue);
            sb.Append(", n = ");
            sb.Append(this.nValue);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Compares this instance with another ConnectionInvokerServerLayout.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for any other type, including a pair with different type
            // arguments, so those compare unequal.
            var that = value as ConnectionInvokerServerLayout<T0, T1>;
            // The default comparers accept null fields and defer to each type's own Equals,
            // keeping this consistent with GetHashCode.
            return that != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.vmValue, that.vmValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.nValue, that.nValue);
        }

        /// <summary>
        /// Computes the hash code for this instance.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies before adding, so field order matters and swapped values
            // usually hash differently. Overflow wraps unless the build is checked.
            int hash = 417627815;
            // This uses the same comparer as Equals, so equal pairs always get equal hashes.
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.vmValue);
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.nValue);
            return hash;
        }
    }
}
