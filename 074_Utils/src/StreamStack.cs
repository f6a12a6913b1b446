/*
 * Holds an immutable generic pair whose two values are set once in the constructor and exposed
 * read-only as id and attribute. Equality, hashing and the text form all use both values, so
 * instances can serve as dictionary keys or set entries as long as the component types hash
 * consistently.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.UtilsLib
{
    sealed class StreamStack<T0, T1>
    {
        #region Variables

        private readonly T0 first;
        private readonly T1 second;

        #endregion

        #region Properties
       
        public StreamStack(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 id
        {
            get { return first; }
        }

        public T1 attribute
        {
            get { return second; }
        }

        #endregion

        #region overrides

        public override string ToString()
        {
            StringBuilder strValue = new StringBuilder();
            strValue.Append("{ id = ");
            // Both values go through Append(object), so for 3 and "x" the result is "{ id = 3,
            // attribute = x }", and a null component appends nothing.
            strValue.Append(first);
            strValue.Append(", attribute = ");
            strValue.Append(second);
            strValue.Append(" }");
            return strValue.ToString();
        }

        public override bool Equals(Object value)
        {
            // Null, or any other type including a pair with different type arguments, makes the
            // cast yield null, and the result is false.
            StreamStack<T0, T1> p = value as StreamStack<T0, T1>;
            if (p == null)
            {
                return false;
            }

            // The default comparers cope with null components, so two pairs whose ids are both
            // null compare equal on that part.
            return (EqualityComparer<T0>.Default.Equals(id, p.id)) && (EqualityComparer<T1>.Default.Equals(attribute, p.attribute));
        }
 
        public override int GetHashCode()
        {
            int hash = -1953001242;
            // The seed is multiplied and added to, once per component and in order, so swapping
            // the two values usually changes the hash even when equality differs.
            hash = (-1521134295) * hash + EqualityComparer<T0>.Default.GetHashCode(id);
            hash = (-1521134295) * hash + EqualityComparer<T1>.Default.GetHashCode(attribute);
            return hash;
        }

        #endregion
    }
}
