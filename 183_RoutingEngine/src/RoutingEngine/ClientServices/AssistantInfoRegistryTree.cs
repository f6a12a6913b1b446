using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Generates a strongly typed tuple with three members.
    /// </summary>
    internal sealed class AssistantInfoRegistryTree<T0, T1, T2>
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
        private readonly T1 resultsCacheIdValue;

        /// <summary>
        /// Backing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 updatedResultsValue;

        /// <summary>
        /// Constructs a new immutable tuple with three members.
        /// </summary>
        [DebuggerHidden]
        public AssistantInfoRegistryTree(T0 subject, T1 resultsCacheId, T2 updatedResults)
        {
            // Values are stored as given; reference members share the caller's object.
            this.subjectValue = subject;
            this.resultsCacheIdValue = resultsCacheId;
            this.updatedResultsValue = updatedResults;
        }

        /// <summary>
        /// Provides read-only access to the <see cref="subject"/> member.
        /// </summary>
        public T0 subject => subjectValue;

        /// <summary>
        /// Provides read-only access to the <see cref="resultsCacheId"/> member.
        /// </summary>
        public T1 resultsCacheId => resultsCacheIdValue;

        /// <summary>
        /// Provides read-only access to the <see cref="updatedResults"/> member.
        /// </summary>
        public T2 updatedResults => updatedResultsValue;

        /// <inheritdoc />
        [DebuggerHidden]
        public override string ToString()
        {
            // The format is "{ subject = a, resultsCacheId = b, updatedResults = c }"; null
            // members append nothing.
            var builder = new StringBuilder();
            builder.Append("{ subject = ");
            builder.Append(subjectValue);
            builder.Append(", resultsCacheId = ");
            builder.Append(resultsCacheIdValue);
            builder.Append(", updatedResults = ");
            builder.Append(updatedResultsValue);
            builder.Append(" }");
            return builder.ToString();
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality requires the exact same generic instantiation, and compares each member
            // with its default comparer, so nulls in matching positions are equal.
            AssistantInfoRegistryTree<T0, T1, T2> other = value as AssistantInfoRegistryTree<T0, T1, T2>;
            return
                other != null
                && EqualityComparer<T0>.Default.Equals(subjectValue, other.subjectValue)
                && EqualityComparer<T1>.Default.Equals(resultsCacheIdValue, other.resultsCacheIdValue)
                && EqualityComparer<T2>.Default.Equals(updatedResultsValue, other.updatedResultsValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed and multiplier mix members in order, so swapping two equal-typed values
            // changes the hash; unchecked overflow just wraps around.
            int hash = 483871505;
            // Each step multiplies the running hash before adding the next member's hash; with all
            // three members null, the result depends only on the seed.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subjectValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(resultsCacheIdValue);
            hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(updatedResultsValue);
            return hash;
        }
    }
}
