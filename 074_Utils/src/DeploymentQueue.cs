/*
 * Assigns integer ids to object references and keeps a two-way map between them, with one lock
 * making each operation atomic. Registration takes the next unused id, scanning upward from the
 * last one handed out and wrapping to zero. Removal clears both maps, and lookups work in either
 * direction. The id list and enumeration return snapshots taken under the lock, so callers can
 * iterate while other threads change the map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public abstract class DeploymentQueue
	{
		public const int nameInstance = -1;

		public abstract int[] CloseDirectory { get; }
	}
	public class AddinSerializer<T> : DeploymentQueue, IEnumerable<T>, IEnumerable where T : class
	{
		private int lastId;

		private readonly object syncRoot = new object();

		private readonly Dictionary<T, int> ids = new Dictionary<T, int>();

		private readonly Dictionary<int, T> items = new Dictionary<int, T>();

		public bool FormatFile(T item, out int id)
		{
			lock (syncRoot)
			{
				// An item that is already registered is refused with id -1, the same value as
				// nameInstance, rather than given a second id.
				if (ids.ContainsKey(item))
				{
					id = -1;
					return false;
				}
				id = NextFreeId();
				if (id == -1)
				{
					return false;
				}
				items[id] = item;
				ids[item] = id;
				return true;
			}
		}

		public bool ExitMethod(T item)
		{
			lock (syncRoot)
			{
				if (!ids.TryGetValue(item, out var id))
				{
					return false;
				}
				ids.Remove(item);
				if (!items.Remove(id))
				{
					// Reaching here means the item had an id but that id had no entry, so the two
					// maps disagree.
					NetworkInvoker.ExitContext(false, "Map and reverse-map are corrupt.");
				}
				return true;
			}
		}

		public override int[] CloseDirectory
		{
			get
			{
				lock (syncRoot)
				{
					return ids.Values.ToArray();
				}
			}
		}

		public bool SortForm(T item, out int id)
		{
			lock (syncRoot)
			{
				return ids.TryGetValue(item, out id);
			}
		}

		public bool SelectForm(int id, out T item)
		{
			lock (syncRoot)
			{
				return items.TryGetValue(id, out item);
			}
		}

		private int NextFreeId()
		{
			// A full map makes this return -1, which makes FormatFile fail.
			if (items.Count == int.MaxValue)
			{
				return -1;
			}
			// lastId is not advanced after an id is assigned, so the next call starts at that
			// now-taken id and steps on. For example, once 0 is taken, the next call moves lastId
			// to 1.
			while (items.ContainsKey(lastId))
			{
				if (lastId == int.MaxValue)
				{
					lastId = 0;
				}
				else
				{
					lastId++;
				}
			}
			return lastId;
		}

		public IEnumerator<T> GetEnumerator()
		{
			T[] array;
			lock (syncRoot)
			{
				array = ids.Keys.ToArray();
			}
			return array.AsEnumerable().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
