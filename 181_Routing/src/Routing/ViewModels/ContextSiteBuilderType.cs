/*
 * Immutable pair of a result and an index with value equality, a matching hash code and a readable
 * text form.
 */
using System;
using System.Collections.Generic;


namespace Routing.ViewModels
{

    internal sealed class ContextSiteBuilderType<TResult, TIndex>
    {
        private readonly TResult resultValue;
        private readonly TIndex indexValue;

        public ContextSiteBuilderType(TResult result, TIndex index)
        {
            this.resultValue = result;
            this.indexValue = index;
        }

        public TResult result { get { return resultValue; } }

        public TIndex index { get { return indexValue; } }

        public override string ToString()
        {
            return "{ result = " + resultValue + ", index = " + indexValue + " }";
        }

        /// <summary>
        /// Equal only to another instance with the same type arguments whose two values match under
        /// each type's default comparer; two null members count as equal.
        /// </summary>
        public override bool Equals(object value)
        {
            return value is ContextSiteBuilderType<TResult, TIndex> &&
                   EqualityComparer<TResult>.Default.Equals(resultValue, ((ContextSiteBuilderType<TResult, TIndex>)value).resultValue) &&
                   EqualityComparer<TIndex>.Default.Equals(indexValue, ((ContextSiteBuilderType<TResult, TIndex>)value).indexValue);
        }

        /// <summary>
        /// Mixes both member hashes into a fixed seed with a fixed multiplier, so equal pairs hash
        /// alike; the default comparer hashes a null member as 0, and the multiplication wraps in
        /// the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 1760295439;
            hash = -1521134295 * hash + EqualityComparer<TResult>.Default.GetHashCode(resultValue);
            hash = -1521134295 * hash + EqualityComparer<TIndex>.Default.GetHashCode(indexValue);
            return hash;
        }
    }
}
