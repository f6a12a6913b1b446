namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>Token for group context aspect.</summary>
    /// <typeparam name="T0">Generic type parameter.</typeparam>
    /// <typeparam name="T1">Generic type parameter.</typeparam>
    internal sealed class GroupContextAspectToken<T0, T1>
    {
        /// <summary>The s value.</summary>
        private readonly T0 x;

        /// <summary>The io value.</summary>
        private readonly T1 y;

        /// <summary>Initializes a new instance of the <see cref="GroupContextAspectToken{T0,T1}"/> class.</summary>
        /// <param name="x">The s value.</param>
        /// <param name="y">The io value.</param>
        public GroupContextAspectToken(T0 x, T1 y)
        {
            // Readonly fields make this type immutable, so it can be used as a hash key safely.
            this.x = x;
            this.y = y;
        }

        /// <summary>Gets the s value.</summary>
        /// <value>The s value.</value>
        public T0 s
        {
            get
            {
                return this.x;
            }
        }

        /// <summary>Gets the io value.</summary>
        /// <value>The io value.</value>
        public T1 io
        {
            get
            {
                return this.y;
            }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{ s = ");
            // Null parts append nothing, giving for example "{ s = , io = 2 }".
            stringBuilder.Append(this.x);
            stringBuilder.Append(", io = ");
            stringBuilder.Append(this.y);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }

        /// <summary>Tests if this GroupContextAspectToken is considered to be equal to another.</summary>
        /// <param name="value">The value.</param>
        /// <returns>True if the objects are considered to be equal, false if they are not.</returns>
        public override bool Equals(object value)
        {
            // A null argument or another type yields false rather than an exception.
            var value2 = value as GroupContextAspectToken<T0, T1>;
            // Both fields must be equal under their default comparers for the tokens to match.
            return value2 != null && EqualityComparer<T0>.Default.Equals(this.x, value2.x)
                    && EqualityComparer<T1>.Default.Equals(this.y, value2.y);
        }

        /// <summary>Returns a hash code for this object.</summary>
        /// <returns>A hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Hash mixes both field hashes from a fixed seed; unchecked makes overflow wrap
            // instead of throwing.
            return unchecked((1481231096 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.x))
                    * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.y));
        }
    }
}
