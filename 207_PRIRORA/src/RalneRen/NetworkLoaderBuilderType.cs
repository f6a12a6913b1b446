/*
 * Immutable triple of three generic values with value semantics. ToString lists the members in
 * declaration order, Equals compares each member with its type's default EqualityComparer, and
 * GetHashCode folds the same three members into one hash, so that equal triples hash alike.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.RalneRen
{
    internal sealed class NetworkLoaderBuilderType<T0, T1, T2>
    {
        public T0 typeData { get; }
        public T1 canMake { get; }
        public T2 numBlocks { get; }

        /// <summary>
        /// Arguments map in order to typeData, canMake and numBlocks, and with no setters the
        /// values stay fixed after construction.
        /// </summary>
        public NetworkLoaderBuilderType(T0 parentName, T1 lastSyncObject, T2 nextWrapper)
        {
            typeData = parentName;
            canMake = lastSyncObject;
            numBlocks = nextWrapper;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("{ typeData = ");
            // A null member appends nothing, so it shows as an empty gap between labels.
            stringBuilder.Append(this.typeData);
            stringBuilder.Append(", canMake = ");
            stringBuilder.Append(this.canMake);
            stringBuilder.Append(", numBlocks = ");
            stringBuilder.Append(this.numBlocks);
            stringBuilder.Append(" }");

            return stringBuilder.ToString();
        }

        public override bool Equals(object value)
        {
            var networkLoaderBuilderType = value as NetworkLoaderBuilderType<T0, T1, T2>;
            bool result;

            // Null, or an object of another type, including other type arguments, is never equal.
            if (networkLoaderBuilderType == null)
            {
                result = false;
            }
            else
            {
                var comparer = EqualityComparer<T0>.Default;
                var comparer2 = EqualityComparer<T1>.Default;
                var comparer3 = EqualityComparer<T2>.Default;
                // The && chain stops at the first unequal member, so the later comparers are not
                // called.
                result = comparer.Equals(this.typeData, networkLoaderBuilderType.typeData)
                         && comparer2.Equals(this.canMake, networkLoaderBuilderType.canMake)
                         && comparer3.Equals(this.numBlocks, networkLoaderBuilderType.numBlocks);
            }

            return result;
        }

        public override int GetHashCode()
        {
            var num = 1519940220;
            var comparer = EqualityComparer<T0>.Default;
            var type = this.typeData;
            // Starting from a fixed seed, each member in turn multiplies the running value by the
            // same factor and adds its own hash. The order matters: swapping two members' values
            // changes the result.
            var num2 = -1521134295 * num + comparer.GetHashCode(type);
            var comparer2 = EqualityComparer<T1>.Default;
            var type2 = this.canMake;
            var num3 = -1521134295 * num2 + comparer2.GetHashCode(type2);
            var comparer3 = EqualityComparer<T2>.Default;
            var type3 = this.numBlocks;
            // A null member contributes 0 through the default comparer, and overflow wraps in the
            // default unchecked context.
            return -1521134295 * num3 + comparer3.GetHashCode(type3);
        }
    }
}
