/*
 * Holds two values, read back as number and snapshot, that cannot be reassigned after
 * construction. Equality, hashing and text all come from both items, so two instances with equal
 * items match as dictionary or set keys.
 */
namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    internal sealed class PartitionStackBuilderType<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 m_item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 m_item2;

        [DebuggerHidden]
        public PartitionStackBuilderType(T0 item1, T1 item2)
        {
            this.m_item1 = item1;
            this.m_item2 = item2;
        }

        public T0 number
        {
            get
            {
                return this.m_item1;
            }
        }

        public T1 snapshot
        {
            get
            {
                return this.m_item2;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Writes the items between fixed labels, for example { number = 7, snapshot = s };
            // StringBuilder writes nothing for a null item, giving { number = 7, snapshot =  }.
            StringBuilder builder = new StringBuilder();
            builder.Append("{ number = ");
            builder.Append(this.m_item1);
            builder.Append(", snapshot = ");
            builder.Append(this.m_item2);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only an instance of this exact generic type can match, so null or any other object
            // gives false; each item is compared with its type's default comparer, and two null
            // items count as equal.
            PartitionStackBuilderType<T0, T1> maker = value as PartitionStackBuilderType<T0, T1>;
            return ((((maker != null) && EqualityComparer<T0>.Default.Equals(this.m_item1, maker.m_item1)) && EqualityComparer<T1>.Default.Equals(this.m_item2, maker.m_item2)));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed, multiplies by a fixed constant and adds the first item's
            // hash, then repeats for the second. Overflow wraps, and swapping the items usually
            // changes the result.
            int num = -1144460111;
            num = (unchecked (-1521134295 * num)) + EqualityComparer<T0>.Default.GetHashCode(this.m_item1);
            return ((unchecked ((-1521134295 * num) + EqualityComparer<T1>.Default.GetHashCode(this.m_item2))));
        }
    }
}
