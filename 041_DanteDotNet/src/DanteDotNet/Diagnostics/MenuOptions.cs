/*
 * Defines two immutable generic pairs with value equality, hashing and a readable ToString, plus
 * an attribute that accepts a string and keeps nothing. Each pair stores its two values in
 * readonly fields set once by the constructor and exposes them through read-only properties.
 * Equality and hashing both go through EqualityComparer<T>.Default for each field, so two pairs
 * that compare equal also produce the same hash.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class MenuOptions<T0, T1>
    {
        /// <summary>
        /// The backing fields are hidden from the debugger's variable view; the matching properties
        /// show the same values.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceField;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 configsField;

        [System.Diagnostics.DebuggerHidden]
        public MenuOptions(T0 device, T1 configs)
        {
            this.deviceField = device;
            this.configsField = configs;
        }

        public T0 device => deviceField;

        public T1 configs => configsField;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for any other type, including a MenuOptions with different
            // type arguments, so such values are never equal; the default comparers also handle
            // null field values.
            MenuOptions<T0, T1> other = value as MenuOptions<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceField, other.deviceField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(configsField, other.configsField);
        }

        /// <summary>
        /// The hash starts from a constant and adds the first field's hash, then multiplies by a
        /// second constant and adds the second field's hash.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-2132329431 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceField)) * -1521134295 + 
                                    System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(configsField);

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ device = {0}, configs = {1} }}", new object[2]
        {
        (object) this.device,
        (object) this.configs
        });

    }

    internal class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The string argument is accepted and discarded.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }

    /// <summary>
    /// Has the same shape as MenuOptions, holding rxChannel and subscription with the same
    /// equality, hashing and ToString rules.
    /// </summary>
    internal sealed class TextFileEventArgs<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 rxChannelField;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 subscriptionField;

        [System.Diagnostics.DebuggerHidden]
        public TextFileEventArgs(T0 rxChannel, T1 subscription)
        {
            this.rxChannelField = rxChannel;
            this.subscriptionField = subscription;
        }

        public T0 rxChannel => rxChannelField;

        public T1 subscription => subscriptionField;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            TextFileEventArgs<T0, T1> other = value as TextFileEventArgs<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(rxChannelField, other.rxChannelField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(subscriptionField, other.subscriptionField);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-1538211788 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(rxChannelField)) * -1521134295
                                      + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(subscriptionField);

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format((System.IFormatProvider)null, "{{ rxChannel = {0}, subscription = {1} }}", new object[2]
        {
        (object) this.rxChannel,
        (object) this.subscription
        });

    }

}
