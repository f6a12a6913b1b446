namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>A deployment invoker aspect token.</summary>
    /// <typeparam name="T0">Generic type parameter.</typeparam>
    /// <typeparam name="T1">Generic type parameter.</typeparam>
    internal sealed class DeploymentInvokerAspectToken<T0, T1>
    {
        /// <summary>The port value.</summary>
        private readonly T0 frequency;

        /// <summary>The index value.</summary>
        private readonly T1 segment;

        /// <summary>Initializes a new instance of the <see cref="DeploymentInvokerAspectToken{T0,T1}"/> class.</summary>
        /// <param name="frequency">The port value.</param>
        /// <param name="segment">The index value.</param>
        public DeploymentInvokerAspectToken(T0 frequency, T1 segment)
        {
            // Both values are fixed at construction; the type is immutable, which keeps its hash
            // code stable as a dictionary key.
            this.frequency = frequency;
            this.segment = segment;
        }

        /// <summary>Gets the port value.</summary>
        /// <value>The port value.</value>
        public T0 port
        {
            get { return this.frequency; }
        }

        /// <summary>Gets the index value.</summary>
        /// <value>The index value.</value>
        public T1 index
        {
            get { return this.segment; }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{ port = ");
            // Append(object) writes nothing for a null value, giving for example "{ port = , index
            // = 3 }".
            stringBuilder.Append(this.frequency);
            stringBuilder.Append(", index = ");
            stringBuilder.Append(this.segment);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }

        /// <summary>Tests if this DeploymentInvokerAspectToken is considered to be equal to another.</summary>
        /// <param name="value">The value.</param>
        /// <returns>True if the objects are considered to be equal, false if they are not.</returns>
        public override bool Equals(object value)
        {
            // The as cast fails for other types and for null, so Equals returns false for both.
            var value2 = value as DeploymentInvokerAspectToken<T0, T1>;
            // Equality is by value of both fields using each type's default comparer, so two
            // separate tokens with equal parts compare equal.
            return value2 != null && EqualityComparer<T0>.Default.Equals(this.frequency, value2.frequency)
                   && EqualityComparer<T1>.Default.Equals(this.segment, value2.segment);
        }

        /// <summary>Returns a hash code for this object.</summary>
        /// <returns>A hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Combines both hashes with a fixed multiplier; unchecked lets the product wrap
            // instead of throwing on overflow.
            return unchecked((-1680203032 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.frequency))
                    * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.segment));
        }
    }
}
