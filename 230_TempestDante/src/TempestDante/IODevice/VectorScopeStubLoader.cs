/*
 * Groups a routingChannel of type T0 and an outputChannel of type T1 into an immutable pair.
 * Construction is the only point where values enter, and the two properties return them unchanged.
 * Value-based Equals and GetHashCode make two pairs holding equal channels match. ToString lists
 * both channels by name.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class VectorScopeStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 routingChannelValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 outputChannelValue;

        /// <summary>
        /// Stores both arguments as given, null included, and never copies or alters them
        /// afterwards.
        /// </summary>
        [DebuggerHidden]
        public VectorScopeStubLoader(T0 routingChannel, T1 outputChannel)
        {
            routingChannelValue = routingChannel;
            outputChannelValue = outputChannel;
        }

        public T0 routingChannel
        {
            get
            {
                return routingChannelValue;
            }
        }
        public T1 outputChannel
        {
            get
            {
                return outputChannelValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null channel leaves an empty gap after its label, for example "{ routingChannel =
            // , outputChannel = x }".
            var builder = new System.Text.StringBuilder();
            builder.Append("{ routingChannel = ");
            builder.Append(routingChannel);
            builder.Append(", outputChannel = ");
            builder.Append(outputChannel);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Returns false rather than throwing when the argument is null or of another type.
            var variable = value as VectorScopeStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(routingChannel, variable.routingChannel)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(outputChannel, variable.outputChannel);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal channel pairs always produce equal hashes because both come from the same
            // formula over the same component hashes. Under default unchecked arithmetic, the
            // products wrap rather than throwing.
            var hashCode = -1735904585;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(routingChannel);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(outputChannel);
            return hashCode;
        }
    }
}
