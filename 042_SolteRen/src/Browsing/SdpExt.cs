/*
 * Ties an SDP network node to its native resource pointer. The constructor registers the node in
 * Instances and then fills its data through Refresh. ReplaceDapiResourceId moves the node to a new
 * pointer and reads it again. Invalidate moves the node from Instances to InvalidatedInstances and
 * zeroes the pointer. The pointer, guid, session and media list are changed only while
 * m_dapiResourceIdLock is held, and a zero pointer is what marks a node invalidated.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolteRen.Browsing
{
	public partial class Sdp : NetworkNode
	{
		private IntPtr m_dapiResourceId;
		private object m_dapiResourceIdLock;
		private string m_guid;
		private SessionData m_sessionData;
		private List<MediaData> m_mediaDatas;

		internal static SdpInstanceDictionary Instances =
			new SdpInstanceDictionary(IntPtrEqualityComparer.Instance);

		/// <summary>
		/// Guarded by locking the list itself. In this code entries are only ever added.
		/// </summary>
		private static List<Sdp> InvalidatedInstances = new List<Sdp>();

		/// <summary>
		/// Linear search over a snapshot of the registered SDPs, returning the first one whose guid
		/// equals the argument, or null.
		/// </summary>
		internal static Sdp Get(string guid)
		{

			foreach (var sdp in Instances.All)
			{
				if (sdp.m_guid.Equals(guid))
				{
					return sdp;
				}
			}
			return null;

		}


		public static IEnumerable<Sdp> GetAllValidSdpDescriptors()
		{
			return Instances.All;
		}

		/// <summary>
		/// Returns a copy, so the caller's view does not change as later invalidations add entries.
		/// </summary>
		public static IEnumerable<Sdp> GetAllInvalidSdpDescriptors()
		{
			lock (InvalidatedInstances)
			{
				return InvalidatedInstances.ToArray();
			}
		}

		/// <summary>
		/// Register runs before Refresh. A pointer that is already registered is refused by
		/// Register, and the refusal is ignored here.
		/// </summary>
		internal Sdp(IntPtr dapiResourceId)
		{
			m_dapiResourceId = dapiResourceId;
			m_dapiResourceIdLock = new object();

			m_guid = string.Empty;
			m_sessionData = null;
			m_mediaDatas = null;
			Instances.Register(m_dapiResourceId, this);

			Refresh();
		}

		public string Guid => m_guid;


		public SessionData Session => m_sessionData;

		
		/// <summary>
		/// Returns a copy taken under the lock. If Refresh never filled the list, as with a node
		/// created on a zero pointer, the List constructor throws ArgumentNullException.
		/// </summary>
		public List<MediaData> Medias
		{
			get
			{
				using (var l = new Lock(m_dapiResourceIdLock))
				{
					return new List<MediaData>(m_mediaDatas);
				}
			}
		}
		
		public override bool IsInvalidated
		{
			get
			{
				using (var l = new Lock(m_dapiResourceIdLock))
				{
					return m_dapiResourceId.Equals(IntPtr.Zero);
				}
			}
		}

		public override string ToString()
		{
			using (var l = new Lock(m_dapiResourceIdLock))
			{
				var sb = new StringBuilder();
				var description = m_guid;
				sb.Append("SDP [").Append(NetworkNodeId).Append("][").Append(description).Append("]");

				return sb.ToString();
			}
		}

		/// <summary>
		/// The node is deregistered under its old key and registered under the new one inside the
		/// same lock. Its data is then re-read from the new resource.
		/// </summary>
		private void ReplaceDapiResourceId(IntPtr newDapiResourceId)
		{
			using (var l = new Lock(m_dapiResourceIdLock))
			{
				Instances.Deregister(m_dapiResourceId);
				m_dapiResourceId = newDapiResourceId;
				Instances.Register(m_dapiResourceId, this);

				Refresh();
			}
		}

		/// <summary>
		/// The guid is the username, session id and origin address written one after another. For
		/// example, "user", 42 and 16909060 give "user4216909060".
		/// </summary>
		private static unsafe string GetGuid(dante_sdp_descriptor* sdpDescriptor)
		{
			var sb = new StringBuilder();
			sb.Append(new string(Module1.dante_sdp_get_origin_username(sdpDescriptor)))
				.Append(Module1.dante_sdp_get_session_id(sdpDescriptor))
				.Append(Module1.dante_sdp_get_origin_addr(sdpDescriptor));

			return sb.ToString();
		}

		/// <summary>
		/// A second call returns early. A deregistration failure throws ApplicationException after
		/// the node has already been added to InvalidatedInstances.
		/// </summary>
		internal override void Invalidate()
		{
			using (var l = new Lock(m_dapiResourceIdLock))
			{
				if (IsInvalidated)
				{
					return;
				}

				lock (InvalidatedInstances)
				{
					InvalidatedInstances.Add(this);
				}
				if (!Instances.Deregister(m_dapiResourceId))
				{
					throw new ApplicationException("SDP has been invalidated but deregistration failed.");
				}
				m_dapiResourceId = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Does nothing once the node is invalidated. Otherwise guid, session and media list are
		/// all rebuilt from the current descriptor, and the loop asks for the media count again on
		/// each pass.
		/// </summary>
		internal override unsafe void Refresh()
		{
			using (var l = new Lock(m_dapiResourceIdLock))
			{
				if (IsInvalidated)
				{
					return;
				}

				var sdpDescriptor = GetDanteSdpDescriptor();
				m_guid = GetGuid(sdpDescriptor);
				m_sessionData = new SessionData(sdpDescriptor);
				m_mediaDatas = new List<MediaData>();
				for (byte i = 0; i < Module1.dante_sdp_get_group_mdesc_count(sdpDescriptor); ++i)
				{
					m_mediaDatas.Add(new MediaData(sdpDescriptor, i));
				}
			}
		}
	}
}
