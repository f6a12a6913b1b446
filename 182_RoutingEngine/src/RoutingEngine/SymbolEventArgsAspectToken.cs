/*
 * A generic collection that is itself a RegistryLayoutAspectToken and keeps distinct items in a
 * private HashSet, exposing them through ICollection. Items are made distinct by their own
 * equality, both when the set is built from a sequence and on Add. DeepClone passes the members to
 * BookmarkInfoAspectToken.DeployCommand and wraps the result in a new set. Enumeration follows the
 * HashSet's order, not insertion order.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A cloneable set of items.
    /// </summary>
    /// <typeparam name="TItem">
    /// The item type.
    /// </typeparam>
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class SymbolEventArgsAspectToken<TItem> :
        RegistryLayoutAspectToken, ICollection<TItem>
        where TItem : RegistryLayoutAspectToken
    {
        #region Instance Fields *****************************************************************
        /// <summary>
        /// Uniqueness follows TItem's Equals and GetHashCode, so an item equal to one already held
        /// is stored only once.
        /// </summary>
        private readonly HashSet<TItem>
            members;
        #endregion
        #region Constructor(s) ******************************************************************
        /// <summary>
        /// Creates an empty set.
        /// </summary>
        public SymbolEventArgsAspectToken()
        {
            members = new HashSet<TItem>();
        }
        /// <summary>
        /// Creates a set holding the specified items.
        /// </summary>
        public SymbolEventArgsAspectToken(IEnumerable<TItem> items)
        {
            // Duplicates in items are dropped here; a null sequence makes the HashSet constructor
            // throw ArgumentNullException.
            members = new HashSet<TItem>(items);
            // Shrinks the capacity to fit the distinct count, so input heavy with duplicates does
            // not leave unused room.
            members.TrimExcess();
        }
        #endregion
        #region Cloning *************************************************************************
        /// <summary>
        /// Creates a set holding deep copies of the items.
        /// </summary>
        public object DeepClone()
        {
            return new SymbolEventArgsAspectToken<TItem>(BookmarkInfoAspectToken.DeployCommand(members));
        }
        #endregion
        #region Implementation of ICollection ***************************************************
        /// <summary>
        /// Adding an item equal to one already held changes nothing, because the HashSet's bool
        /// result is discarded.
        /// </summary>
        public void Add(TItem item) { members.Add(item);}
        public void Clear() { members.Clear();}
        public bool Contains(TItem item) { return members.Contains(item); }
        public void CopyTo(TItem[] array, int arrayIndex)
        {
            members.CopyTo(array, arrayIndex);
        }

        public bool Remove(TItem item)
        {
            return members.Remove(item);
        }

        public int Count { get { return members.Count; } }

        bool ICollection<TItem>.IsReadOnly
        {
            // Uses the HashSet's answer, which is false, so callers may add and remove items.
            get { return ((ICollection<TItem>)members).IsReadOnly; }
        }
        #endregion
        #region Implementation of IEnumerable ***************************************************
        /// <summary>
        /// Returns an enumerator over the items.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator() { return members.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion
    }
}
