namespace PRIRORA.TalbeVik
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.TalbeVik;
    using PRIRORA.UtilsLib;

    #endregion Using Directives

    /// <summary>
    ///     Implementation of ITypedValue for a value of type T
    /// </summary>
    /// <typeparam name="T">The type of value to represent</typeparam>
    internal class TypedValue<T> : ITypedValue
    {
        #region Constructors

        /// <summary>
        /// The value is stored as given; null is allowed for reference types.
        /// </summary>
        public TypedValue(T value)
        {
            this.value = value;
        }

        #endregion Constructors

        #region Fields

        private readonly T value;

        #endregion Fields

        #region Operations

        /// <summary>
        ///     Cast the encapsulated value to the specified type TOut
        /// </summary>
        /// <typeparam name="TOut">The type to cast to</typeparam>
        /// <returns>The encapsulated value cast to type TOut</returns>
        public TOut CastTo<TOut>()
        {
            // Only an exact type match succeeds. A TypedValue<int> asked for object or long throws
            // rather than converting.
            if (this is TypedValue<TOut>)
            {
                return (this as TypedValue<TOut>).value;
            }

            throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TOut)));
        }

        /// <summary>
        ///     Return the type of the encapsulated value
        /// </summary>
        /// <returns>The type of the encapsulated value</returns>
        public Type GetValueType()
        {
            // This is the runtime type of the stored value, which can be a subclass of T. A null
            // value throws NullReferenceException here.
            return value.GetType();
        }

        /// <summary>
        ///     Return a string representing the encapsulated value
        /// </summary>
        /// <returns>
        ///     A string representing the encapsulated value, or
        ///     an empty string if the encapsulated value is null
        /// </returns>
        public string GetValueString()
        {
            return value == null ? string.Empty : value.ToString();
        }

        #endregion Operations
    }

    /// <summary>
    ///     A collection of extension methods for TalbeVik types
    /// </summary>
    internal static class LinkedListExtensions
    {
        #region Operations

        /// <summary>
        ///     Find the node with name in this LinkedList of IPerformsInit
        /// </summary>
        /// <param name="list">The IPerformsInit LinkedList to search</param>
        /// <param name="name">The name of the IPerformsInit node to find</param>
        /// <returns>The IPerformsInit LinkedListNode or null if no match was found</returns>
        public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list,
            string name)
        {
            // Walks from the head and returns the first node whose name matches exactly (ordinal,
            // case-sensitive). An empty list, or no match, returns null.
            var e = list.First;

            while (e != null)
            {
                if (e.Value.Name == name)
                {
                    return e;
                }

                e = e.Next;
            }

            return null;
        }

        #endregion Operations
    }
}
