/*
 * Holds two values of any types as a read-only pair that is set once in the constructor and
 * exposed through getters. Equality, hashing and text output are all built from both fields, and
 * Equals and GetHashCode agree, so instances can serve as dictionary keys or set members.
 */
using System.Collections.Generic;
using System.Text;

namespace AudioServer
{
    internal sealed class BookmarkService<T0, T1>
    {
        private readonly T0 _parameterControllers;
        private readonly T1 _index;

        public BookmarkService(T0 parameterControllers, T1 index)
        {
            _parameterControllers = parameterControllers;
            _index = index;
        }

        public T0 parameterControllers
        {
            get { return _parameterControllers; }
        }

        public T1 index
        {
            get { return _index; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ parameterControllers = ");
            builder.Append((object)_parameterControllers);
            builder.Append(", index = ");
            builder.Append((object)_index);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            // The as cast yields null for null input or any other type, including the same class
            // with different type arguments, so all of those compare unequal.
            BookmarkService<T0, T1> other = value as BookmarkService<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(_parameterControllers, other._parameterControllers)
                && EqualityComparer<T1>.Default.Equals(_index, other._index);
        }

        public override int GetHashCode()
        {
            int hash = 233536361;
            // Each field is folded in by multiply-then-add, which wraps on overflow in an
            // unchecked context. Because of this, swapping the two field values generally changes
            // the hash.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_parameterControllers);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_index);
            return hash;
        }
    }
}
