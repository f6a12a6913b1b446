using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Generates a strongly typed tuple with three members.
    /// </summary>
    internal sealed class VectorContextRegistryTree<T0, T1, T2>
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
        private readonly T1 affectedResultsOfSubjectValue;

        /// <summary>
        /// Backing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 cacheIdValue;

        /// <summary>
        /// Constructs a new immutable tuple with three members.
        /// </summary>
        [DebuggerHidden]
        public VectorContextRegistryTree(T0 subject, T1 affectedResultsOfSubject, T2 cacheId)
        {
            // Values are stored as given; reference members share the caller's object.
            this.subjectValue = subject;
            this.affectedResultsOfSubjectValue = affectedResultsOfSubject;
            this.cacheIdValue = cacheId;
        }

        /// <summary>
        /// Provides read-only access to the <see cref="subject"/> member.
        /// </summary>
        public T0 subject => subjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="affectedResultsOfSubject"/> member.
        /// </summary>
        public T1 affectedResultsOfSubject => affectedResultsOfSubjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="cacheId"/> member.
        /// </summary>
        public T2 cacheId => cacheIdValue;

        /// <inheritdoc />
        [DebuggerHidden]
        public override string ToString()
        {
            // The format is "{ subject = a, affectedResultsOfSubject = b, cacheId = c }"; null
            // members append nothing.
            var builder = new StringBuilder();
            builder.Append("{ subject = ");
            builder.Append(subjectValue);
            builder.Append(", affectedResultsOfSubject = ");
            builder.Append(affectedResultsOfSubjectValue);
            builder.Append(", cacheId = ");
            builder.Append(cacheIdValue);
            builder.Append(" }");
            return builder.ToString();
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality requires the exact same generic instantiation, and compares each member
            // with its default comparer, so nulls in matching positions are equal.
            VectorContextRegistryTree<T0, T1, T2> other = value as VectorContextRegistryTree<T0, T1, T2>;
            return
                other != null
                && EqualityComparer<T0>.Default.Equals(subjectValue, other.subjectValue)
                && EqualityComparer<T1>.Default.Equals(affectedResultsOfSubjectValue, other.affectedResultsOfSubjectValue)
                && EqualityComparer<T2>.Default.Equals(cacheIdValue, other.cacheIdValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // This seed differs from the other tuples, so equal member values in different tuple
            // types tend to hash differently; overflow wraps around.
            int hash = -606784407;
            // The running hash is multiplied before each member is added, making the result
            // order-dependent, so swapping the first and last values generally changes it.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subjectValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(affectedResultsOfSubjectValue);
            hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(cacheIdValue);
            return hash;
        }
    }
}
