using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     A domain found for a subject using a domain factory.
    /// </summary>
    /// <typeparam name="T0">
    ///     The type of the subject from which to create the domain.
    /// </typeparam>
    /// <typeparam name="T1">
    ///     The type of the created domain.
    /// </typeparam>
    internal sealed class ContextListServerLayout<T0, T1>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ContextListServerLayout{T0, T1}"/> class.
        /// </summary>
        /// <param name="subject">
        ///     The subject from which the domain was created.
        /// </param>
        /// <param name="domain">
        ///     The domain created from the provided subject.
        /// </param>
        [DebuggerHidden]
        public ContextListServerLayout(T0 subject, T1 domain)
        {
            // Both values are stored as given; null is allowed, since the comparers used below
            // accept null.
            this.subjectValue = subject;
            this.domainValue = domain;
        }

        /// <summary>
        /// The backing fields are hidden from the debugger so that only the subject and domain
        /// properties appear.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 subjectValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 domainValue;

        /// <summary>
        ///     Gets the subject.
        /// </summary>
        /// <value>
        ///     The subject from which the domain was created.
        /// </value>
        public T0 subject
        {
            get
            {
                return subjectValue;
            }
        }

        /// <summary>
        ///     Gets the domain.
        /// </summary>
        /// <value>
        ///     The domain created from the provided subject.
        /// </value>
        public T1 domain
        {
            get
            {
                return domainValue;
            }
        }

        /// <summary>
        ///     Returns the results of evoking <see cref="object.ToString()"/> on
        ///     the subject and domain.
        /// </summary>
        /// <returns>
        ///     A string  with the results of evoking <see cref="object.ToString()"/>
        ///     on <see cref="subject"/> and <see cref="domain"/>.
        /// </returns>
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ subject = ");
            // A null value appends nothing, giving for example "{ subject = , domain = x }".
            builder.Append(subjectValue);
            builder.Append(", domain = ");
            builder.Append(domainValue);
            builder.Append(" }");

            return builder.ToString();
        }

        /// <summary>
        ///     Compares the specified instance to this instance
        ///     for equality.
        /// </summary>
        /// <returns>
        ///     <see langword="true"/> if the provided object is equal
        ///     to this instance; otherwise <see langword="false"/>.
        /// </returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only the same closed generic type can be equal; a pair with other type arguments
            // gives false.
            var other = value as ContextListServerLayout<T0, T1>;

            // Default comparers make two nulls equal and use each type's own Equals otherwise.
            return other != null &&
                EqualityComparer<T0>.Default.Equals(subjectValue, other.subjectValue) &&
                EqualityComparer<T1>.Default.Equals(domainValue, other.domainValue);
        }

        /// <summary>
        ///     Gets the hashcode of this instance.
        /// </summary>
        /// <returns>
        ///     A hashcode calculated based on <see cref="subject"/> and
        ///     <see cref="domain"/>.
        /// </returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed and multiplier combine both hashes in order, so swapping subject and domain
            // usually changes the hash; overflow wraps under the default unchecked context.
            int hash = 714021191;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(subjectValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(domainValue);
            return hash;
        }
    }
}
