using System.Collections.Concurrent;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Helper class for lookups between various parts of a routing engine. Provides lookup support in both ways. Fully thread-safe and uses
	/// lock free technique with the help of <see cref="System.Collections.Concurrent.ConcurrentDictionary{TKey, TValue}"/>.
	/// </summary>
	/// <typeparam name="TKey">Type of the keys in the lookup helper.</typeparam>
	/// <typeparam name="TValue">Type of the values in the lookup helper.</typeparam>
	public class DeploymentHelperServerLayout<TKey, TValue> where TKey : struct
	{
		#region Fields

		/// <summary>
		/// Lookup.
		/// </summary>
		private readonly ConcurrentDictionary<TKey, TValue> lookup = new ConcurrentDictionary<TKey, TValue>();

		#endregion

		#region Public methods

		/// <summary>
		/// Tries to add a given key-value pair, but only if <paramref name="value"/> is not null and the key is not already in use.
		/// </summary>
		/// <param name="key">Key for the pair.</param>
		/// <param name="value">Value for the pair.</param>
		/// <returns>True on success, false if any aforementioned contraint would be violated.</returns>
		public bool LoadPage(TKey key, TValue value)
		{
			// A null value is rejected before TryAdd, so no lookup entry ever holds null. An
			// existing key is kept and false is returned.
			return ReferenceEquals(value, null) ? false : this.lookup.TryAdd(key, value);
		}

		/// <summary>
		/// Tries to remove a key-value pair from the lookup using their key.
		/// </summary>
		/// <param name="key">Key to use for the removal.</param>
		/// <returns>True on success, false if the key was not in the lookup.</returns>
		internal bool SearchPartition(TKey key)
		{
			TValue removed;
			// The removed value is discarded; only success is reported.
			return this.lookup.TryRemove(key, out removed);
		}

		/// <summary>
		/// Checks whether a given key is in the lookup.
		/// </summary>
		/// <param name="key">Key to search for.</param>
		/// <returns>True if the key is in the lookup, false otherwise.</returns>
		public bool DeployIcon(TKey key)
		{
			return this.lookup.ContainsKey(key);
		}

		/// <summary>
		/// Gets a key entry from a given value.
		/// </summary>
		/// <param name="value">Value to search for in the lookup to get its key.</param>
		/// <returns>Key to the <paramref name="value"/> or default(<typeparamref name="TKey"/>) if <paramref name="value"/> is not in the lookup.</returns>
		public TKey PrintStub(TValue value)
		{
			// This is a linear scan over a snapshot of the entries. If several keys hold equal
			// values, which one is returned is not defined. A missing value gives default(TKey),
			// which cannot be told apart from a real key equal to the default.
			return this.lookup.FirstOrDefault(pair => pair.Value.Equals(value)).Key;
		}

		/// <summary>
		/// Gets a value entry from a given key.
		/// </summary>
		/// <param name="key">Key to search for in the lookup to get its value.</param>
		/// <returns>Value to the <paramref name="key"/> or default(<typeparamref name="TValue"/>) if no entry could be found with the given <paramref name="key"/>.</returns>
		public TValue DisconnectAspect(TKey key)
		{
			TValue value;
			// A missing key gives default(TValue), which is null for reference types. Values are
			// never null, so null means the key was absent.
			return this.lookup.TryGetValue(key, out value) ? value : default(TValue);
		}

		#endregion
	}
}
