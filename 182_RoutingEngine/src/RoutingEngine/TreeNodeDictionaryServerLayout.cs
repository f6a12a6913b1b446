/*
 * An unordered collection of distinct items, backed by a HashSet using T's default equality, that
 * is itself a ComponentResolverServerLayout. DeepClone builds a new collection from the sequence
 * DriveAttributeServerLayout.EnablePane returns for the current items. The remaining members
 * forward to the set.
 */
using PRIRORA.UtilsLib;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
   [DebuggerDisplay("Count = {Count}")]
   public class TreeNodeDictionaryServerLayout<T> : ComponentResolverServerLayout, ICollection<T>
      where T : ComponentResolverServerLayout
   {
      private readonly HashSet<T> items;

      public TreeNodeDictionaryServerLayout()
      {
         items = new HashSet<T>();
      }

      public TreeNodeDictionaryServerLayout(IEnumerable<T> source)
      {
         items = new HashSet<T>(source);
         // Capacity is trimmed only after building from a sequence, which releases space reserved
         // during the bulk load.
         items.TrimExcess();
      }

      public object DeepClone()
      {
         return new TreeNodeDictionaryServerLayout<T>(DriveAttributeServerLayout.EnablePane<T>(items));
      }

      public void Add(T item)
      {
         // Adding an item already present leaves the set unchanged and reports nothing.
         items.Add(item);
      }

      public void Clear()
      {
         items.Clear();
      }

      public bool Contains(T item)
      {
         return items.Contains(item);
      }

      public void CopyTo(T[] array, int arrayIndex)
      {
         // The array must have room from arrayIndex for Count items, or HashSet throws.
         items.CopyTo(array, arrayIndex);
      }

      public bool Remove(T item)
      {
         return items.Remove(item);
      }

      public int Count
      {
         get { return items.Count; }
      }

      bool ICollection<T>.IsReadOnly
      {
         // Forwards to the HashSet, which reports false, so the collection is writable.
         get { return ((ICollection<T>)items).IsReadOnly; }
      }

      public IEnumerator<T> GetEnumerator()
      {
         return items.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
