/*
 * Wraps a HashSet of elements whose type derives from TeltanexConverterPaneSite and exposes it
 * through ICollection, with every member except DeepClone passing straight through to that set.
 * DeepClone hands the current elements to AddinSetPaneSite.LoadMenuItem and builds a new instance
 * over whatever that call returns, so the copy never shares its backing HashSet with the original.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes;
    using Utils;

    //
    //Summary:
    //    Set of deep-cloneable elements that can itself be deep-cloned
    [DebuggerDisplay("Count = {Count}")]
    public class EmulatorEventArgsPaneSite<TArchive> : TeltanexConverterPaneSite, ICollection<TArchive>, IEnumerable<TArchive>, IEnumerable
        where TArchive : TeltanexConverterPaneSite
    {
        /// <summary>
        /// Uses the default equality of TArchive, so an element equal to one already held is stored
        /// only once.
        /// </summary>
        private readonly HashSet<TArchive> elements;

        //
        //Summary:
        //    Initializes an empty instance of the set
        public EmulatorEventArgsPaneSite()
        {
            elements = new HashSet<TArchive>();
        }

        //
        //Summary:
        //    Initializes an instance of the set with the elements
        //    provided in the enumeration
        //
        //Parameters:
        //  enumeration:
        //    Enumerable set of elements
        public EmulatorEventArgsPaneSite(IEnumerable<TArchive> enumeration)
        {
            elements = new HashSet<TArchive>(enumeration);
            // Duplicates in the enumeration have already collapsed in the constructor call above;
            // TrimExcess then shrinks the capacity to the resulting count.
            elements.TrimExcess();
        }

        public object DeepClone()
        {
            return new EmulatorEventArgsPaneSite<TArchive>(AddinSetPaneSite.LoadMenuItem(elements));
        }

        public void Add(TArchive item)
        {
            // The bool from HashSet.Add is dropped, so adding a duplicate does nothing and reports
            // nothing.
            elements.Add(item);
        }

        public void Clear()
        {
            elements.Clear();
        }

        public bool Contains(TArchive item)
        {
            return elements.Contains(item);
        }

        public void CopyTo(TArchive[] array, int arrayIndex)
        {
            elements.CopyTo(array, arrayIndex);
        }

        public bool Remove(TArchive item)
        {
            return elements.Remove(item);
        }

        public int Count
        {
            get { return elements.Count; }
        }

        bool ICollection<TArchive>.IsReadOnly
        {
            get { return ((ICollection<TArchive>)elements).IsReadOnly; }
        }

        public IEnumerator<TArchive> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
