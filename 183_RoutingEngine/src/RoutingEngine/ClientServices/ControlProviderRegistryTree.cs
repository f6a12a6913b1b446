using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Generates a strongly typed tuple with two members.
    /// </summary>
    internal sealed class ControlProviderRegistryTree<T0, T1>
    {
        /// <summary>
        /// Backing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 subjectValue;

        /// <summary>
        /// Backing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 domainValue;

        /// <summary>
        /// Constructs a new immutable tuple with two members.
        /// </summary>
        [DebuggerHidden]
        public ControlProviderRegistryTree(T0 subject, T1 domain)
        {
            // Values are stored as given; reference members share the caller's object.
            this.subjectValue = subject;
            this.domainValue = domain;
        }

        /// <summary>
        /// Provides read-only access to the <see cref="subject"/> member.
        /// </summary>
        public T0 subject => subjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="domain"/> member.
        /// </summary>
        public T1 domain => domainValue;

        /// <inheritdoc />
        [DebuggerHidden]
        public override string ToString()
        {
            // The format is "{ subject = a, domain = b }"; null members append nothing.
            var builder = new StringBuilder();
            builder.Append("{ subject = ");
            builder.Append(subjectValue);
            builder.Append(", domain = ");
            builder.Append(domainValue);
            builder.Append(" }");
            return builder.ToString();
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality requires the exact same generic instantiation and member-wise default
            // equality, so nulls in matching positions are equal.
            ControlProviderRegistryTree<T0, T1> other = value as ControlProviderRegistryTree<T0, T1>;
            return
                other != null
                && EqualityComparer<T0>.Default.Equals(subjectValue, other.subjectValue)
                && EqualityComparer<T1>.Default.Equals(domainValue, other.domainValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is specific to this tuple type and the combination is order-dependent;
            // overflow wraps around.
            int hash = 714021191;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subjectValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(domainValue);
            return hash;
        }
    }
}
