/*
 * Immutable pair of two generic values with value semantics. ToString prints both members, Equals
 * compares them one by one with their default comparers, and GetHashCode combines the same two
 * hashes, so equal pairs hash alike and can serve as set or dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.RalneRen
{
    internal sealed class ImageQueueBuilderType<T0, T1>
    {
        public T0 DisplayNum { get; }
        public T1 Regular { get; }

        public ImageQueueBuilderType(T0 parentName, T1 lastSyncObject)
        {
            this.DisplayNum = parentName;
            this.Regular = lastSyncObject;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{ DisplayNum = ");
            // Append(object) writes nothing for a null member, leaving an empty gap after the
            // label.
            stringBuilder.Append(this.DisplayNum);
            stringBuilder.Append(", Regular = ");
            stringBuilder.Append(this.Regular);
            stringBuilder.Append(" }");

            return stringBuilder.ToString();
        }

        public override bool Equals(object value)
        {
            var imageQueueBuilderType = value as ImageQueueBuilderType<T0, T1>;

            // Null, or any other type, including a pair with different type arguments, makes the
            // cast yield null and gives false.
            return imageQueueBuilderType != null
                   && EqualityComparer<T0>.Default.Equals(this.DisplayNum, imageQueueBuilderType.DisplayNum)
                   && EqualityComparer<T1>.Default.Equals(this.Regular, imageQueueBuilderType.Regular);
        }

        public override int GetHashCode()
        {
            var num = -1614346183;
            // Each step multiplies the running value by a fixed factor and adds one member's hash,
            // wrapping silently on overflow in the default unchecked context.
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.DisplayNum);
            num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.Regular);
            return num;
        }
    }
}
