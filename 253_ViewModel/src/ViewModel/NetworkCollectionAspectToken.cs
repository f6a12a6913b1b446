namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>A network collection aspect token.</summary>
    /// <typeparam name="T0">Generic type parameter.</typeparam>
    /// <typeparam name="T1">Generic type parameter.</typeparam>
    internal sealed class NetworkCollectionAspectToken<T0, T1>
    {
        /// <summary>The control value.</summary>
        private readonly T0 x;

        /// <summary>The number value.</summary>
        private readonly T1 y;

        /// <summary>Initializes a new instance of the <see cref="NetworkCollectionAspectToken{T0,T1}"/> class.</summary>
        /// <param name="x">The control value.</param>
        /// <param name="y">The number value.</param>
        public NetworkCollectionAspectToken(T0 x, T1 y)
        {
            // Values are set once and never change, so equality and hash code stay consistent for
            // the object's lifetime.
            this.x = x;
            this.y = y;
        }

        /// <summary>Gets the control value.</summary>
        /// <value>The control value.</value>
        public T0 control
        {
            get { return this.x; }
        }

        /// <summary>Gets the number value.</summary>
        /// <value>The number value.</value>
        public T1 number
        {
            get { return this.y; }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{ control = ");
            // A null value appends nothing, for example "{ control = , number = 5 }".
            stringBuilder.Append(this.x);
            stringBuilder.Append(", number = ");
            stringBuilder.Append(this.y);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }

        /// <summary>Tests if this NetworkCollectionAspectToken is considered to be equal to another.</summary>
        /// <param name="value">The value.</param>
        /// <returns>True if the objects are considered to be equal, false if they are not.</returns>
        public override bool Equals(object value)
        {
            // Returns false when value is null or a token with different type arguments.
            var value2 = value as NetworkCollectionAspectToken<T0, T1>;
            // Compares both fields with the default comparer for each type, so equal parts make
            // equal tokens.
            return value2 != null && EqualityComparer<T0>.Default.Equals(this.x, value2.x)
                   && EqualityComparer<T1>.Default.Equals(this.y, value2.y);
        }

        /// <summary>Returns a hash code for this object.</summary>
        /// <returns>A hash code for this object.</returns>
        public override int GetHashCode()
        {
            // The seed differs from the other token types, but the mixing is the same; unchecked
            // allows wrap-around on overflow.
            return unchecked((755166807 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.x))
                    * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.y));
        }
    }
}
