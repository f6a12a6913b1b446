using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Associate items with IDs.
   /// </summary>
   /// <typeparam name="T">
   ///    The type of the associated items.
   /// </typeparam>
   public sealed class MessageMap<T> : IEnumerable<KeyValuePair<int, T>> where T : RegistryLayoutAspectToken
   {
      /// <summary>
      /// The indexer setter overwrites an existing ID, while Add throws ArgumentException on a
      /// duplicate ID; the getter throws KeyNotFoundException when the ID is missing.
      /// </summary>
      private readonly Dictionary<int, T> items = new Dictionary<int, T>();

      /// <summary>
      ///    Gets or sets the item with a given ID.
      /// </summary>
      public T this[int id] { get { return items[id]; } set { items[id] = value; } }

      /// <summary>
      ///    Get the number of contained items.
      /// </summary>
      /// <value>
      ///    The number of items in this collection.
      /// </value>
      public int Count { get { return items.Count; } }

      /// <summary>
      ///    Gets all contained items.
      /// </summary>
      /// <value>
      ///    The items in this collection.
      /// </value>
      public IEnumerable<T> Values { get { return items.Values; } }

      /// <summary>
      ///    Associates an item with a given ID.
      /// </summary>
      /// <param name="id">
      ///    The ID to associate.
      /// </param>
      /// <param name="item">
      ///    The item to register.
      /// </param>
      public void Add(int id, T item) { items.Add(id, item); }

      /// <summary>
      ///    Removes the item with a given ID.
      /// </summary>
      /// <param name="id">
      ///    The ID whose item is to be removed.
      /// </param>
      /// <returns>
      ///    Whether an item was removed.
      /// </returns>
      public bool Remove(int id) { return items.Remove(id); }

      /// <summary>
      ///    Gets a copy of all contained items.
      /// </summary>
      /// <value>
      ///    A dictionary mapping all IDs to deep copies of their items.
      /// </value>
      public Dictionary<int, T> Snapshot { get { return items.ToDictionary(pair => pair.Key, pair => (T) pair.Value.DeepClone()); } }

      /// <summary>
      ///    Checks if an item is contained.
      /// </summary>
      /// <param name="id">
      ///    The ID to look for.
      /// </param>
      /// <returns>
      ///    Whether the item is contained.
      /// </returns>
      public bool Contains(int id) { return items.ContainsKey(id); }

      /// <summary>
      ///    Clears all IDs together with their items.
      /// </summary>
      public void Clear() { items.Clear(); }

      /// <summary>
      ///    Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>
      ///    A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used
      ///    to iterate through the collection.
      /// </returns>
      /// <filterpriority>1</filterpriority>
      public IEnumerator<KeyValuePair<int, T>> GetEnumerator() { return items.GetEnumerator(); }
      /// <summary>
      /// Only Snapshot copies items; this enumerator and Values hand out the stored instances, so
      /// changes made through them affect the map.
      /// </summary>
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }
}
