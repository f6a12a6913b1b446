using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Hands out the lowest free index to each key and maps indices and keys both ways.
	/// </summary>
	public class IndexMap<T>
	{
		private readonly object syncRoot = new object();
		private readonly Dictionary<T, int> indicesByKey = new Dictionary<T, int>();
		private readonly SortedDictionary<int, T> keysByIndex = new SortedDictionary<int, T>();

		/// <summary>
		/// The indices allocated so far, in ascending order.
		/// </summary>
		public int[] AllocatedIndices
		{
			get { lock (syncRoot) return keysByIndex.Keys.ToArray(); }
		}

		/// <summary>
		/// Allocates the lowest free index to the key; false if the key already holds one.
		/// </summary>
		public bool Allocate(T key, out int index)
		{
			lock (syncRoot)
			{
				if (indicesByKey.ContainsKey(key))
				{
					index = -1;
					return false;
				}

				index = 0;
				foreach (int allocated in keysByIndex.Keys)
				{
					if (allocated != index)
						break;
					index++;
				}

				indicesByKey.Add(key, index);
				keysByIndex.Add(index, key);
				return true;
			}
		}

		/// <summary>
		/// Frees the key's index; false if the key holds none.
		/// </summary>
		public bool Deallocate(T key)
		{
			lock (syncRoot)
			{
				if (!indicesByKey.TryGetValue(key, out int index))
					return false;
				indicesByKey.Remove(key);
				keysByIndex.Remove(index);
				return true;
			}
		}

		/// <summary>
		/// Finds the index allocated to the key.
		/// </summary>
		public bool Resolve(T key, out int index)
		{
			lock (syncRoot) return indicesByKey.TryGetValue(key, out index);
		}

		/// <summary>
		/// Finds the key the index is allocated to.
		/// </summary>
		public bool Lookup(int index, out T key)
		{
			lock (syncRoot) return keysByIndex.TryGetValue(index, out key);
		}
	}
}
