/*
 * Bundles a curFormatter with its curFormatData in an immutable object. Both parts are fixed at
 * construction and are compared, hashed and printed together, so two instances with equal parts
 * act as the same key.
 */
using System.Collections.Generic;
using System.Text;

namespace AudioServer
{
    internal sealed class ConnectionDictionary<T0, T1>
    {
        private readonly T0 _curFormatter;
        private readonly T1 _curFormatData;

        public ConnectionDictionary(T0 curFormatter, T1 curFormatData)
        {
            _curFormatter = curFormatter;
            _curFormatData = curFormatData;
        }

        public T0 curFormatter
        {
            get { return _curFormatter; }
        }

        public T1 curFormatData
        {
            get { return _curFormatData; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ curFormatter = ");
            // The object cast routes to Append(object), which writes each field's ToString and
            // appends nothing for null. For example, a null curFormatData prints as "{
            // curFormatter = x, curFormatData =  }".
            builder.Append((object)_curFormatter);
            builder.Append(", curFormatData = ");
            builder.Append((object)_curFormatData);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            ConnectionDictionary<T0, T1> other = value as ConnectionDictionary<T0, T1>;
            // Both fields must match under their type's default comparer, and the second is
            // checked only once the first matches.
            return other != null
                && EqualityComparer<T0>.Default.Equals(_curFormatter, other._curFormatter)
                && EqualityComparer<T1>.Default.Equals(_curFormatData, other._curFormatData);
        }

        public override int GetHashCode()
        {
            int hash = -1487400100;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_curFormatter);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_curFormatData);
            return hash;
        }
    }
}
