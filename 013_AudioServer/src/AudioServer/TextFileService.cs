/*
 * Keeps a formatComponent and a legNum together as a value-compared, read-only pair. Equals,
 * GetHashCode and ToString each read both fields, so the pair behaves as a single composite key.
 */
using System.Collections.Generic;
using System.Text;

namespace AudioServer
{
    internal sealed class TextFileService<T0, T1>
    {
        private readonly T0 _formatComponent;
        private readonly T1 _legNum;

        public TextFileService(T0 formatComponent, T1 legNum)
        {
            _formatComponent = formatComponent;
            _legNum = legNum;
        }

        public T0 formatComponent
        {
            get { return _formatComponent; }
        }

        public T1 legNum
        {
            get { return _legNum; }
        }

        public override string ToString()
        {
            // Each field is appended as an object, so value types are boxed and printed through
            // their own ToString.
            StringBuilder builder = new StringBuilder();
            builder.Append("{ formatComponent = ");
            builder.Append((object)_formatComponent);
            builder.Append(", legNum = ");
            builder.Append((object)_legNum);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            TextFileService<T0, T1> other = value as TextFileService<T0, T1>;
            // A null argument or a non-matching type ends the check at the first clause, returning
            // false without touching either comparer.
            return other != null
                && EqualityComparer<T0>.Default.Equals(_formatComponent, other._formatComponent)
                && EqualityComparer<T1>.Default.Equals(_legNum, other._legNum);
        }

        public override int GetHashCode()
        {
            int hash = 1695894654;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_formatComponent);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_legNum);
            return hash;
        }
    }
}
