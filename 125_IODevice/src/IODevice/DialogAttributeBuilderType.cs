/*
 * Holds two values, read back as asString and integrity, that cannot be reassigned after
 * construction. Equality, hashing and text all come from both items, so two instances with equal
 * items match as dictionary or set keys.
 */
namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class DialogAttributeBuilderType<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 m_item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 m_item2;

        [DebuggerHidden]
        public DialogAttributeBuilderType(T0 item1, T1 item2)
        {
            this.m_item1 = item1;
            this.m_item2 = item2;
        }

        public T0 asString
        {
            get
            {
                return this.m_item1;
            }
        }

        public T1 integrity
        {
            get
            {
                return this.m_item2;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Writes the items between fixed labels, for example { asString = a, integrity = 1 };
            // StringBuilder writes nothing for a null item, giving { asString = , integrity = 1 }.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("{ asString = ");
            builder.Append(this.m_item1);
            builder.Append(", integrity = ");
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
            DialogAttributeBuilderType<T0, T1> maker = value as DialogAttributeBuilderType<T0, T1>;
            return ((((maker != null) && EqualityComparer<T0>.Default.Equals(this.m_item1, maker.m_item1)) && EqualityComparer<T1>.Default.Equals(this.m_item2, maker.m_item2)));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed, multiplies by a fixed constant and adds the first item's
            // hash, then repeats for the second. Overflow wraps, and the order of the items
            // changes the result.
            int num = 1971203086;
            num = (unchecked (-1521134295 * num)) + EqualityComparer<T0>.Default.GetHashCode(this.m_item1);
            return ((unchecked ((-1521134295 * num) + EqualityComparer<T1>.Default.GetHashCode(this.m_item2))));
        }
    }
}
