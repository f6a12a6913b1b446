/*
 * Maps native browse pointers to their Browser objects, using the comparer given at construction.
 * Register, Get and All each run inside a Lock taken on the dictionary. All copies the values into
 * a new array, so callers can iterate it after the lock is released while other threads keep
 * registering.
 */
using System;
using System.Collections.Generic;

namespace SolteRen
{
	internal class BrowserInstanceDictionary
	{
		private Dictionary<IntPtr, Browsing.Browser> m_instances;
		private object m_lock;

		public BrowserInstanceDictionary(IEqualityComparer<IntPtr> equalityComparer)
		{
			m_instances = new Dictionary<IntPtr, Browsing.Browser>(equalityComparer);
		}

		/// <summary>
		/// Returns false and leaves the existing entry in place when the key is already present, so
		/// the first browser registered under a pointer wins.
		/// </summary>
		public bool Register(IntPtr key, Browsing.Browser value)
		{
			using (var l = new Lock(m_instances))
			{
				if (this.m_instances.ContainsKey(key))
				{
					return false;
				}
				this.m_instances.Add(key, value);
				return true;
			}
		}

		public Browsing.Browser Get(IntPtr key)
		{
			using (var l = new Lock(this.m_instances))
			{
				Browsing.Browser value = null;
				if (this.m_instances.TryGetValue(key, out value))
				{
					return value;
				}
				return null;
			}
		}

		public int Count => m_instances.Count;

		/// <summary>
		/// The array is a snapshot: browsers registered later do not appear in it.
		/// </summary>
		public Browsing.Browser[] All
		{
			get
			{
				using (var l = new Lock(m_instances))
				{
					var all = this.m_instances.Values;
					var values = new Browsing.Browser[all.Count];
					var i = 0;
					foreach (var v in all)
					{
						values[i] = v;
						++i;
					}
					return values;
				}
			}
		}


		public Dictionary<IntPtr, Browsing.Browser>.ValueCollection ValueCollection => m_instances.Values;
	}
}
