/*
 * Couples a browsedChannel of type T0 with a txChannel of type T1 as an immutable value object.
 * The constructor fixes both values, and the getters only read them back. Equals, GetHashCode and
 * ToString are built from the two properties, so pairs with equal channels behave as the same key.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class PluginConverterStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 browsedChannelValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 txChannelValue;

        /// <summary>
        /// DebuggerHidden keeps the debugger from stepping into this constructor and the overridden
        /// members below.
        /// </summary>
        [DebuggerHidden]
        public PluginConverterStubLoader(T0 browsedChannel, T1 txChannel)
        {
            browsedChannelValue = browsedChannel;
            txChannelValue = txChannel;
        }

        public T0 browsedChannel
        {
            get
            {
                return browsedChannelValue;
            }
        }
        public T1 txChannel
        {
            get
            {
                return txChannelValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Appending a T through the object overload formats a value-type component with its
            // own ToString. A null component adds no text.
            var builder = new System.Text.StringBuilder();
            builder.Append("{ browsedChannel = ");
            builder.Append(browsedChannel);
            builder.Append(", txChannel = ");
            builder.Append(txChannel);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The result is true only when the argument is the same closed generic type and both
            // channels are equal under their default comparers.
            var variable = value as PluginConverterStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(browsedChannel, variable.browsedChannel)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(txChannel, variable.txChannel);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The formula is (seed × -1521134295 + hash(browsedChannel)) × -1521134295 +
            // hash(txChannel), with overflow wrapping under default unchecked arithmetic.
            var hashCode = 848684732;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(browsedChannel);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(txChannel);
            return hashCode;
        }
    }
}
