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
    internal sealed class BuilderEventArgsRegistryTree<T0, T1, T2>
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
        private readonly T1 refreshedResultsOfSubjectValue;

        /// <summary>
        /// Backing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 cacheIdValue;

        /// <summary>
        /// Constructs a new immutable tuple with three members.
        /// </summary>
        [DebuggerHidden]
        public BuilderEventArgsRegistryTree(T0 subject, T1 refreshedResultsOfSubject, T2 cacheId)
        {
            // Values are stored as given; reference members share the caller's object.
            this.subjectValue = subject;
            this.refreshedResultsOfSubjectValue = refreshedResultsOfSubject;
            this.cacheIdValue = cacheId;
        }

        /// <summary>
        /// Provides read-only access to the <see cref="subject"/> member.
        /// </summary>
        public T0 subject => subjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="refreshedResultsOfSubject"/> member.
        /// </summary>
        public T1 refreshedResultsOfSubject => refreshedResultsOfSubjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="cacheId"/> member.
        /// </summary>
        public T2 cacheId => cacheIdValue;

        /// <inheritdoc />
        [DebuggerHidden]
        public override string ToString()
        {
            // The format is "{ subject = a, refreshedResultsOfSubject = b, cacheId = c }"; null
            // members append nothing.
            var builder = new StringBuilder();
            builder.Append("{ subject = ");
            builder.Append(subjectValue);
            builder.Append(", refreshedResultsOfSubject = ");
            builder.Append(refreshedResultsOfSubjectValue);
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
            BuilderEventArgsRegistryTree<T0, T1, T2> other = value as BuilderEventArgsRegistryTree<T0, T1, T2>;
            return
                other != null
                && EqualityComparer<T0>.Default.Equals(subjectValue, other.subjectValue)
                && EqualityComparer<T1>.Default.Equals(refreshedResultsOfSubjectValue, other.refreshedResultsOfSubjectValue)
                && EqualityComparer<T2>.Default.Equals(cacheIdValue, other.cacheIdValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is specific to this tuple type; the multiply-and-add steps wrap on overflow
            // rather than throw.
            int hash = -1710903005;
            // Because of the multiplication, the members' hashes combine in order, so equal values
            // in swapped positions usually give a different hash.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subjectValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(refreshedResultsOfSubjectValue);
            hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(cacheIdValue);
            return hash;
        }
    }
}
