/*
 * Wraps a value behind the non-generic IValueHolder so callers can read it back typed, as its
 * runtime type or as text, and adds a name lookup over linked lists of IPerformsInit entries.
 */
using PRIRORA.TalbeVik;
using System;
using System.Collections.Generic;

namespace RalneRen.AppInit
{
    internal class ValueHolder<T0> : IValueHolder
    {
        private readonly T0 value;

        public ValueHolder(T0 value)
        {
            this.value = value;
        }

        /// <summary>
        /// Implicit cast to requested type
        /// </summary>
        /// <typeparam name="T1">Requested return type</typeparam>
        /// <returns>Cast value</returns>
        public T1 GetValue<T1>()
        {
            // Works only when T1 is exactly T0: a ValueHolder<int> asked for long or object gets
            // null and throws below.
            var result = (object)this as ValueHolder<T1>;
            if (result != null) return result.value;
            throw new InvalidCastException($"Cannot cast from type {typeof(T0)} to {typeof(T1)}");
        }

        public Type GetValueType()
        {
            // Reports the runtime type, possibly a subtype of T0; a null value throws.
            return value.GetType();
        }

        public string GetValueString()
        {
            return value.ToString();
        }
    }

    internal static class InitListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            // Returns the first node with an exactly equal Name, or null for no match or an empty
            // list.
            for (var node = list.First; node != null; node = node.Next)
                if (node.Value.Name == name)
                    return node;

            return null;
        }
    }

    internal interface IValueHolder
    {
        T1 GetValue<T1>();

        Type GetValueType();

        string GetValueString();
    }
}
