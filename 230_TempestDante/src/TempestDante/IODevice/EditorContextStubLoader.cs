/*
 * Pairs a channelParamIdAndParamDriver value of type T0 with a renraTroParamIdAttribute value of
 * type T1 in an immutable object. Once the constructor has run, the properties return the stored
 * values unchanged. Structural Equals and GetHashCode let equal pairs match as keys, and ToString
 * renders both values for logging or debugging.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class EditorContextStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 channelParamIdAndParamDriverValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 renraTroParamIdAttributeValue;

        /// <summary>
        /// Accepts any values, including null, without validation. A null component simply flows
        /// into Equals, GetHashCode and ToString, which all tolerate it.
        /// </summary>
        [DebuggerHidden]
        public EditorContextStubLoader(T0 channelParamIdAndParamDriver, T1 renraTroParamIdAttribute)
        {
            channelParamIdAndParamDriverValue = channelParamIdAndParamDriver;
            renraTroParamIdAttributeValue = renraTroParamIdAttribute;
        }

        public T0 channelParamIdAndParamDriver
        {
            get
            {
                return channelParamIdAndParamDriverValue;
            }
        }
        public T1 renraTroParamIdAttribute
        {
            get
            {
                return renraTroParamIdAttributeValue;
            }
        }

        /// <summary>
        /// Output looks like "{ channelParamIdAndParamDriver = a, renraTroParamIdAttribute = b }";
        /// nulls print as empty text.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("{ channelParamIdAndParamDriver = ");
            builder.Append(channelParamIdAndParamDriver);
            builder.Append(", renraTroParamIdAttribute = ");
            builder.Append(renraTroParamIdAttribute);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Component comparison uses EqualityComparer<T>.Default, so a T that implements
            // IEquatable<T> is compared through that interface rather than by reference.
            var variable = value as EditorContextStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(channelParamIdAndParamDriver, variable.channelParamIdAndParamDriver)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(renraTroParamIdAttribute, variable.renraTroParamIdAttribute);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies the running value by -1521134295 before adding the next
            // component's hash, so the order of components affects the result. A null component
            // contributes 0 to the sum.
            var hashCode = -1477987449;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(channelParamIdAndParamDriver);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(renraTroParamIdAttribute);
            return hashCode;
        }
    }
}
