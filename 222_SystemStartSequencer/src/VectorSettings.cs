namespace SystemStartSequencer
{
    /// <summary>Defines attribute-exists rule.</summary>
    /// <typeparam name="T0">Data type of the element.</typeparam>
    /// <typeparam name="T1">Value type of the attribute.</typeparam>
    internal sealed class VectorSettings<T0, T1>
    {
        /// <summary>Node containing the <see cref="VectorSettings{T0,T1}.attribute"/>.</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 element;

        /// <summary>Attribute value whose existence is to be checked.</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 attributeValue;

        /// <summary>Initializes a new instance of the <see cref="VectorSettings{T0,T1}"/> class.</summary>
        /// <param name="element"><see cref="VectorSettings{T0,T1}.xElement"/> property value holder field.</param>
        /// <param name="attributeValue"><see cref="VectorSettings{T0,T1}.attribute"/> property value holder field.</param>
        [System.Diagnostics.DebuggerHidden]
        public VectorSettings(T0 element, T1 attributeValue)
        {
            // Both fields are readonly and set only here, so the hash stays stable while an
            // instance is used as a dictionary key.
            this.element = element;
            this.attributeValue = attributeValue;
        }

        /// <summary>Gets the element.</summary>
        /// <value><see cref="VectorSettings{T0,T1}.element"/> property value.</value>
        public T0 xElement
        {
            get
            {
                return this.element;
            }
        }

        /// <summary>Gets the attribute of <see cref="VectorSettings{T0,T1}.xElement"/>.</summary>
        /// <value><see cref="VectorSettings{T0,T1}.attributeValue"/> property value.</value>
        public T1 attribute
        {
            get
            {
                return this.attributeValue;
            }
        }

        /// <summary>Check if two objects have the same fields.</summary>
        /// <param name="value">Potentially also the <see cref="VectorSettings{T0,T1}"/> type.</param>
        /// <returns>True if the types match and all fields are equal.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for a null argument or for any other type, including other
            // type arguments of this class, so Equals returns false for them.
            VectorSettings<T0, T1> result = value as VectorSettings<T0, T1>;

            // The default comparers treat two null fields as equal, which Equals and GetHashCode
            // both rely on.
            return result != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.element, result.element) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.attributeValue, result.attributeValue);
        }

        /// <summary>Fetch the hash value.</summary>
        /// <returns>Hash value which is to be used as Dictionary key and Hashtable key.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Unchecked lets the multiply and add wrap on overflow instead of throwing. Equal
            // instances get equal hashes because the same default comparers are used as in Equals.
            return unchecked((((976970602 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.element)) * -1521134295) + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.attributeValue));
        }

        /// <summary>String representation.</summary>
        /// <returns>Dump of all fields with property names.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null field prints as nothing and the doubled braces print as single braces, so
            // element "a" with a null attribute gives "{ xElement = a, attribute =  }".
            return string.Format(format: "{{ xElement = {0}, attribute = {1} }}", arg0: this.element?.ToString(), arg1: this.attributeValue?.ToString());
        }
    }
}
