/*
 * ValueWrapper holds one value of a fixed type behind the non-generic IValueWrapper, so mixed
 * types can share one collection and each value is read back by asking for its stored type.
 * FindByName scans a linked list of IPerformsInit for a node by name.
 */
using PRIRORA.TalbeVik;
using System.Collections.Generic;

namespace PRIRORA.TalbeVik
{
    // This is an example of a class when we need to cast interfaces.

    interface IValueWrapper
    {
        T GetValue<T>();
        System.Type GetValueType();
        string GetValueString();
    }

    class ValueWrapper<T0> : IValueWrapper
    {
        readonly T0 value;
        public ValueWrapper(T0 value)
        {
            this.value = value;
        }

        public T GetValue<T>()
        {
            // This cast succeeds only when T is exactly T0, so a ValueWrapper<int> asked for long
            // throws rather than converting.
            ValueWrapper<T> wrapper = this as ValueWrapper<T>;

            if (wrapper != null)
            {
                return wrapper.value;
            }

            throw new System.InvalidCastException(string.Format("Cannot cast from type {0} to {1}", typeof(T0), typeof(T)));
        }

        public System.Type GetValueType()
        {
            // Boxing reports the runtime type, which can be a subclass of T0.
            System.Object boxed = value;

            return boxed.GetType();
        }

        public string GetValueString()
        {
            System.Object boxed = value;

            return boxed.ToString();
        }
    }

    static class PerformsInitListExtensions
    {
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {
            // The scan runs from First, so the first matching node wins; an empty list or no match
            // returns null.
            for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next)
            {
                if (node.Value.Name == name)
                {
                    return node;
                }
            }

            return null;
        }
    }
}
