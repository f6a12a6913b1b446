/*
 * Carries a curTypeInfo and a curListIndex as one immutable value with field-by-field equality.
 * Its hash and its readable text form follow from the same two fields, so equal instances always
 * hash alike.
 */
using System.Collections.Generic;
using System.Text;

namespace AudioServer
{
    internal sealed class NetworkDesigner<T0, T1>
    {
        private readonly T0 _curTypeInfo;
        private readonly T1 _curListIndex;

        /// <summary>
        /// The fields are readonly, so the pair itself never changes after this constructor. If T0
        /// or T1 is a reference type, though, the referenced object can still change and alter the
        /// hash.
        /// </summary>
        public NetworkDesigner(T0 curTypeInfo, T1 curListIndex)
        {
            _curTypeInfo = curTypeInfo;
            _curListIndex = curListIndex;
        }

        public T0 curTypeInfo
        {
            get { return _curTypeInfo; }
        }

        public T1 curListIndex
        {
            get { return _curListIndex; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ curTypeInfo = ");
            builder.Append((object)_curTypeInfo);
            builder.Append(", curListIndex = ");
            builder.Append((object)_curListIndex);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            NetworkDesigner<T0, T1> other = value as NetworkDesigner<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(_curTypeInfo, other._curTypeInfo)
                && EqualityComparer<T1>.Default.Equals(_curListIndex, other._curListIndex);
        }

        public override int GetHashCode()
        {
            int hash = 1429493540;
            // The default comparer gives zero for a null field, so then only the seed and the
            // multiplications shape the result.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_curTypeInfo);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_curListIndex);
            return hash;
        }
    }
}
