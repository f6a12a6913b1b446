/*
 * Maps native SDP pointers to Sdp nodes. Register, Get, All and Deregister each run inside a Lock
 * taken on the dictionary, and All returns a copied snapshot. A key can hold only one node:
 * Register refuses duplicates, and Deregister reports whether a key was actually removed.
 */
using System;
using System.Collections.Generic;


namespace SolteRen
{
	internal class SdpInstanceDictionary
	{
		private Dictionary<IntPtr, Browsing.Sdp> m_instances;
		private object m_lock;

		public SdpInstanceDictionary(IEqualityComparer<IntPtr> equalityComparer)
		{
			m_instances = new Dictionary<IntPtr, Browsing.Sdp>(equalityComparer);
		}

		public Browsing.Sdp Get(IntPtr key)
		{
			using (var l = new Lock(m_instances))
			{
				Browsing.Sdp value = null;
				if (m_instances.TryGetValue(key, out value))
				{
					return value;
				}
				return null;
			}
		}

		public int Count => m_instances.Count;

		public Browsing.Sdp[] All
		{
			get
			{
				using (var l = new Lock(m_instances))
				{
					var all = this.m_instances.Values;
					var values = new Browsing.Sdp[all.Count];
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


		public Dictionary<IntPtr, Browsing.Sdp>.ValueCollection ValueCollection => m_instances.Values;
		

		/// <summary>
		/// Returns false without replacing the existing node when the key is present.
		/// </summary>
		public bool Register(IntPtr key, Browsing.Sdp value)
		{
			using (var l = new Lock(m_instances))
			{
				if (m_instances.ContainsKey(key))
				{
					return false;
				}
				m_instances.Add(key, value);
				return true;
			}
		}

		/// <summary>
		/// Returns false for a key that is not registered. Sdp.Invalidate treats that as an error.
		/// </summary>
		public bool Deregister(IntPtr key)
		{
			using (var l = new Lock(m_instances))
			{
				bool retVal = m_instances.Remove(key);

				return retVal;
			}
		}
	}
}
