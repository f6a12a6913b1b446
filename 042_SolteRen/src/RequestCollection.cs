/*
 * Stores requests in a list and guards it by locking on that list, with each request identified by
 * its pointer Id. Add rejects a null or duplicate Id, GetById scans the list linearly, and All
 * hands out a copy. The limit sizes the list and feeds Headroom, and Dispose clears the list.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace SolteRen
{
	/// <summary>
	/// 
	/// Thread-safe container for requests of a certain type.
	/// This type should inherit from Request.
	/// 
	/// </summary>
	
	public class RequestCollection<TRequest> : IDisposable where TRequest : Request
	{
		/// <summary>
		/// Read in the default constructor after this initializer runs, so it is 40 there; changing
		/// it later does not alter an existing collection's limit.
		/// </summary>
		public ushort DefaultLimit = 40;
		
		public RequestCollection()
		{
			m_requests = new List<TRequest>(this.DefaultLimit);
			m_requestLimit = this.DefaultLimit;
		}

		public RequestCollection(ushort requestLimit)
		{
			m_requests = new List<TRequest>(requestLimit);
			m_requestLimit = requestLimit;
		}
		
		public ushort Count	{ get { return (ushort)m_requests.Count; } }
		/// <summary>
		/// Computed in int and then cast, so a count above the limit wraps, e.g. a limit of 40 with
		/// 41 requests gives 65535; neither property takes the lock.
		/// </summary>
		public ushort Headroom { get { return (ushort)(m_requestLimit - m_requests.Count); } }
		
		public List<TRequest> All
		{
			get
			{ 
				lock (this.m_requests)
				{
					return new List<TRequest>(this.m_requests);
				}
			}
		}

		/// <summary>
		/// Returns the live list without locking, unlike All.
		/// </summary>
		public List<TRequest> Requests	{ get { return this.m_requests; } }
		
		public override string ToString()
		{
			lock (m_requests) 
			{
				if (m_requests.Count == 0) 
				{
					return "No requests";
				}
				
				
				StringBuilder sb = new StringBuilder();
				
				ushort count = (ushort)m_requests.Count;
				
				sb.Append("Num requests: ").Append(count).AppendLine();
				
				foreach (Request req in m_requests)
				{
					sb.AppendLine(req.ToString());
				}
				
				return sb.ToString();
			}
		}

		unsafe internal void Add(TRequest request)
		{
			lock (m_requests) 
			{
				void* id = (void*)request.Id;

				if (id == null) 
				{
					throw new ArgumentException("Request should already have a valid ID", "request");	// Request should already have valid ID
				}

				/* Check there are no clashes */
				
				TRequest current = GetByIdCore(id);
				
				if (current != null) 
				{
					throw new ArgumentException(string.Format("{0} clashes by ID with {1}", request, current), "request");	// Clash!
				}

				m_requests.Add(request);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal bool Remove(TRequest request)
		{
			lock (m_requests) 
			{
				// Removes only the first matching entry and returns false if none matched.
				return m_requests.Remove(request);
			}
		}

		internal void Clear()
		{
			lock (m_requests) 
			{
				m_requests.Clear();
			}
		}

		unsafe internal TRequest GetById(void* id)
		{
			lock (m_requests) 
			{
				return GetByIdCore(id);
			}
		}

		unsafe private TRequest GetByIdCore(void* id)
		{
			foreach (TRequest req in m_requests)
			{
				if (req.Id == id) 
				{
					return req;
				}
			}

			// Returns null when no request has the given Id.
			return default(TRequest);
		}

		unsafe private List<TRequest> m_requests;
		private ushort m_requestLimit;
				
		#region IDisposable implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Clear();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
