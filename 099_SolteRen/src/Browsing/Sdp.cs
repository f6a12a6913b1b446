using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using SolteRen.Browsing;
using Lock = System.Threading.Monitor;

namespace SolteRen.Browsing
{
    /// <summary>
    /// Dante node Session Description Protocol (SDP) descriptor.
    /// </summary>
    public partial class Sdp : NetworkNode
    {
        /// <summary>
        /// Gets the Dante node SDP having the specified SDP GUID.
        /// </summary>
        internal static Sdp Get(string guid)
        {
            // Searches a snapshot of valid descriptors, so invalidated descriptors are never
            // returned.
            Sdp[] instances = Instances.All;
            for (int i = 0; i < instances.Length; ++i)
            {
                Sdp sdp = instances[i];
                // The GUID comparison is exact and ordinal; an empty GUID can match a descriptor
                // that has not been refreshed yet.
                if (sdp.m_guid.Equals(guid))
                {
                    return sdp;
                }
            }

            return null;
        }

        /// <summary>
        /// Dante SDP descriptor identifier/handle.
        /// </summary>
        private IntPtr m_dapiResourceId = IntPtr.Zero;

        /// <summary>
        /// SDP resource lock instance.
        /// </summary>
        private Object m_dapiResourceIdLock;

        /// <summary>
        /// GUID of this Dante node.
        /// </summary>
        private string m_guid;

        /// <summary>
        /// Dante node Session data.
        /// </summary>
        private SessionData m_sessionData;

        /// <summary>
        /// Dante node Media data.
        /// </summary>
        private List<MediaData> m_mediaDatas;

        /// <summary>
        /// Creates a Dante node SDP descriptor for the specified native resource and registers it.
        /// </summary>
        private Sdp(IntPtr dapiResourceId)
        {
            m_dapiResourceId = dapiResourceId;
            m_dapiResourceIdLock = new Object();
            m_guid = string.Empty;
            m_sessionData = null;
            m_mediaDatas = null;

            // Registration fails silently if the handle is already registered, and then the
            // existing descriptor stays mapped.
            Instances.Register(m_dapiResourceId, this);
        }

        /// <summary>
        /// Replaces the native SDP descriptor resource of this Dante node and extracts the new descriptor state.
        /// </summary>
        private void ReplaceDapiResourceId(IntPtr newDapiResourceId)
        {
            // Swapping the handle, re-registering and refreshing all happen under the instance
            // lock, so readers never see the new handle with stale data.
            lock (m_dapiResourceIdLock)
            {
                //
                // Deregister the Dante node
                //

                Instances.Deregister(m_dapiResourceId);

                //
                // Set the DAPI resource ID
                //

                m_dapiResourceId = newDapiResourceId;

                //
                // Register the new Dante node with the map
                //

                Instances.Register(m_dapiResourceId, this);

                //
                // Extract the new Dante SDP descriptor
                //

                Refresh();
            }
        }

        /// <summary>
        /// Returns the descriptor already registered with this SDP's GUID, moved over to the new
        /// native resource, otherwise a new one; built is true only in the last case. Returns null
        /// when the resource has no descriptor.
        /// </summary>
        internal static unsafe Sdp RevalidateOrBuild(IntPtr dapiResourceId, ref bool built)
        {
            built = false;
            dante_sdp_descriptor* sdpDescriptor = null;
            Module1.db_browse_sdp_get_descriptor((db_browse_sdp*)dapiResourceId.ToPointer(), &sdpDescriptor);
            if (sdpDescriptor == null)
            {
                return null;
            }

            Sdp sdp = Get(GetGuid(sdpDescriptor));
            if (sdp != null)
            {
                sdp.ReplaceDapiResourceId(dapiResourceId);
                return sdp;
            }

            built = true;
            sdp = new Sdp(dapiResourceId);
            sdp.Refresh();
            return sdp;
        }

        /// <summary>
        /// Gets the native descriptor of this SDP's resource.
        /// </summary>
        private unsafe dante_sdp_descriptor* GetDanteSdpDescriptor()
        {
            dante_sdp_descriptor* sdpDescriptor = null;
            Module1.db_browse_sdp_get_descriptor((db_browse_sdp*)m_dapiResourceId.ToPointer(), &sdpDescriptor);
            return sdpDescriptor;
        }

        private unsafe static string GetGuid(dante_sdp_descriptor* sdpDescriptor)
        {
            StringBuilder guid = new StringBuilder();
            // The GUID joins user name, session ID and origin address with no separator, so
            // different parts can produce the same text.
            guid.Append(new string(Module1.dante_sdp_get_origin_username(sdpDescriptor)));
            guid.Append(Module1.dante_sdp_get_session_id(sdpDescriptor));
            guid.Append(Module1.dante_sdp_get_origin_addr(sdpDescriptor));
            return guid.ToString();
        }

        /// <summary>
        /// Bit indicating whether the node is invalidated.
        /// </summary>
        public override bool IsInvalidated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    // A zero handle is the only mark of invalidation.
                    return m_dapiResourceId.Equals(IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Invalidates the native node resource associated with this managed Dante node.
        /// </summary>
        internal override void Invalidate()
        {
            lock (m_dapiResourceIdLock)
            {
                if (!IsInvalidated)
                {
                    // An invalidated descriptor is kept in a static list and never removed from
                    // it.
                    lock (InvalidatedInstances)
                    {
                        InvalidatedInstances.Add(this);
                    }

                    // The handle must be registered at this point; a failed deregistration means
                    // the registry and this instance disagree.
                    if (!Instances.Deregister(m_dapiResourceId))
                    {
                        throw new ApplicationException("SDP has been invalidated but deregistration failed.");
                    }

                    // Zeroing the handle last means a second call does nothing.
                    m_dapiResourceId = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Updates the map between native Dante nodes and associated managed Dante node instances.
        /// </summary>
        internal override unsafe void Refresh()
        {
            lock (m_dapiResourceIdLock)
            {
                // An invalidated descriptor keeps its last extracted GUID, session and media data.
                if (!IsInvalidated)
                {
                    //
                    // Extract the new Dante SDP descriptor
                    //

                    dante_sdp_descriptor* os = GetDanteSdpDescriptor();

                    m_guid = GetGuid(os);
                    m_sessionData = new SessionData(os);

                    // A new list replaces the old one, so copies handed out earlier by Medias are
                    // not affected.
                    m_mediaDatas = new List<MediaData>();
                    // The loop index is a byte, matching the per-media accessors.
                    for (byte i = 0; i < Module1.dante_sdp_get_group_mdesc_count(os); ++i)
                    {
                        m_mediaDatas.Add(new MediaData(os, i));
                    }
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets the Dante media session data.
        /// </summary>
        public class SessionData
        {
            // Session
            private string m_originatorUserName;
            private ulong m_id;
            private uint m_originatorIpAddress;
            private string m_name;
            private string m_information;
            private uint m_connectionAddress;
            private DanteClockGrandmasterUuid m_networkClockReference;
            private string m_networkClockSubdomain;
            private ushort m_streamNumChannels;
            private ushort m_streamEncoding;
            private uint m_streamSampleRate;
            private ushort m_streamPort;
            private byte m_streamPayloadType;

            /// <summary>
            /// Populates the media session data.
            /// </summary>
            internal unsafe SessionData(dante_sdp_descriptor* danteSdpDescriptor)
            {
                m_originatorUserName = new string(Module1.dante_sdp_get_origin_username(danteSdpDescriptor));
                m_id = Module1.dante_sdp_get_session_id(danteSdpDescriptor);
                m_originatorIpAddress = Module1.dante_sdp_get_origin_addr(danteSdpDescriptor);
                // A null session name or information pointer becomes an empty string rather than
                // null.
                m_name = (Module1.dante_sdp_get_session_name(danteSdpDescriptor) != (sbyte*)0 ? new string(Module1.dante_sdp_get_session_name(danteSdpDescriptor)) : string.Empty);
                m_information = (Module1.dante_sdp_get_session_information(danteSdpDescriptor) != (sbyte*)0 ? new string(Module1.dante_sdp_get_session_information(danteSdpDescriptor)) : string.Empty);
                m_connectionAddress = Module1.dante_sdp_get_session_conn_addr(danteSdpDescriptor);

                var uuid = Module1.dante_sdp_get_network_clock_ref(danteSdpDescriptor);
                // A missing clock reference becomes the Empty UUID.
                m_networkClockReference = (uuid != null ? new DanteClockGrandmasterUuid(*uuid) : DanteClockGrandmasterUuid.Empty);

                var subdomain = Module1.dante_sdp_get_network_clock_ref_domain(danteSdpDescriptor);
                m_networkClockSubdomain = (subdomain != null ? new string((sbyte*)subdomain) : string.Empty);

                m_streamNumChannels = Module1.dante_sdp_get_stream_num_chans(danteSdpDescriptor);
                m_streamEncoding = Module1.dante_sdp_get_stream_encoding(danteSdpDescriptor);
                m_streamSampleRate = Module1.dante_sdp_get_stream_sample_rate(danteSdpDescriptor);
                m_streamPort = Module1.dante_sdp_stream_get_port(danteSdpDescriptor);
                m_streamPayloadType = Module1.dante_sdp_get_stream_payload_type(danteSdpDescriptor);

                GC.KeepAlive(this);
            }

            public string OriginatorUserName
            {
                get
                {
                    return m_originatorUserName;
                }
            }

            /// <summary>
            /// The originator's address, held as the library gives it (network byte order).
            /// </summary>
            public System.Net.IPAddress OriginatorIpAddress
            {
                get
                {
                    return new System.Net.IPAddress(m_originatorIpAddress);
                }
            }

            /// <summary>
            /// The session's connection address, held as the library gives it (network byte order).
            /// </summary>
            public System.Net.IPAddress ConnectionAddress
            {
                get
                {
                    return new System.Net.IPAddress(m_connectionAddress);
                }
            }

            public ulong Id
            {
                get
                {
                    return m_id;
                }
            }

            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            public string Information
            {
                get
                {
                    return m_information;
                }
            }

            public DanteClockGrandmasterUuid NetworkClockReference
            {
                get
                {
                    return m_networkClockReference;
                }
            }

            public string NetworkClockSubdomain
            {
                get
                {
                    return m_networkClockSubdomain;
                }
            }

            public ushort StreamNumChannels
            {
                get
                {
                    return m_streamNumChannels;
                }
            }

            public ushort StreamEncoding
            {
                get
                {
                    return m_streamEncoding;
                }
            }

            public uint StreamSampleRate
            {
                get
                {
                    return m_streamSampleRate;
                }
            }

            public ushort StreamPort
            {
                get
                {
                    return m_streamPort;
                }
            }

            public byte StreamPayloadType
            {
                get
                {
                    return m_streamPayloadType;
                }
            }
        }

        /// <summary>
        /// Gets the Dante media stream data.
        /// </summary>
        public class MediaData
        {
            // [Media]
            private string m_id;
            private uint m_clockOffset;
            private string m_title;
            private uint m_connectionAddress;
            private ushort m_port;

            /// <summary>
            /// Populates the media data.
            /// </summary>
            internal unsafe MediaData(dante_sdp_descriptor* danteSdpDescriptor, byte index)
            {
                m_id = (Module1.dante_sdp_get_mdesc_id(danteSdpDescriptor, index) != (sbyte*)0 ? new string(Module1.dante_sdp_get_mdesc_id(danteSdpDescriptor, index)) : string.Empty);
                m_clockOffset = Module1.dante_sdp_get_mdesc_clock_offset(danteSdpDescriptor, index);
                m_title = (Module1.dante_sdp_get_mdesc_title(danteSdpDescriptor, index) != (sbyte*)0 ? new string(Module1.dante_sdp_get_mdesc_title(danteSdpDescriptor, index)) : string.Empty);
                m_connectionAddress = Module1.dante_sdp_get_mdesc_conn_addr(danteSdpDescriptor, index);
                m_port = Module1.dante_sdp_get_mdesc_stream_port(danteSdpDescriptor, index);

                GC.KeepAlive(this);
            }

            public string Id
            {
                get
                {
                    return m_id;
                }
            }

            public uint ClockOffset
            {
                get
                {
                    return m_clockOffset;
                }
            }

            public string Title
            {
                get
                {
                    return m_title;
                }
            }

            public ushort Port
            {
                get
                {
                    return m_port;
                }
            }

            /// <summary>
            /// The stream's connection address, held as the library gives it (network byte order).
            /// </summary>
            public System.Net.IPAddress ConnectionAddress
            {
                get
                {
                    return new System.Net.IPAddress(m_connectionAddress);
                }
            }
        }

        /// <summary>
        /// Gets a list of all valid Dante node SDP descriptors.
        /// </summary>
        /// <remarks>
        /// Instances of SDP descriptors are 'valid' unless they have been invalidated.
        /// </remarks>
        /// <see cref="SolteRen.Browsing.Sdp.Invalidate"/>
        /// <see cref="SolteRen.Browsing.Sdp.Refresh"/>
        /// <see cref="SolteRen.Browsing.Sdp.GetAllInvalidSdpDescriptors"/>
        public static IEnumerable<Sdp> GetAllValidSdpDescriptors()
        {
            // Returns a snapshot array; descriptors invalidated later still appear in it.
            return Instances.All;
        }

        /// <summary>
        /// Gets a list of all invalid Dante node SDP descriptors.
        /// </summary>
        /// <see cref="SolteRen.Browsing.Sdp.Invalidate"/>
        /// <see cref="SolteRen.Browsing.Sdp.Refresh"/>
        /// <see cref="SolteRen.Browsing.Sdp.GetAllValidSdpDescriptors"/>
        public static IEnumerable<Sdp> GetAllInvalidSdpDescriptors()
        {
            // Returns a copy taken under the list's lock, so callers do not iterate it while
            // Invalidate is appending to it.
            lock (InvalidatedInstances)
            {
                return InvalidatedInstances.ToArray();
            }
        }

        /// <summary>
        /// Gets the SDP GUID, which is a combination of the Dante node user name, session ID, and origin IP address.
        /// </summary>
        /// <seealso cref="SolteRen.Browsing.Sdp.Session"/>
        public string Guid
        {
            get
            {
                return m_guid;
            }
        }

        /// <summary>
        /// Gets the Dante node session information.
        /// </summary>
        /// <seealso cref="SolteRen.Browsing.Sdp.Guid"/>
        public SessionData Session
        {
            get
            {
                return m_sessionData;
            }
        }

        /// <summary>
        /// Gets the Dante node media descriptor.
        /// </summary>
        public List<MediaData> Medias
        {
            get
            {
                lock (m_dapiResourceIdLock)
                {
                    // Returns a copy under the lock; this throws if Refresh has never filled the
                    // list.
                    return new List<MediaData>(m_mediaDatas);
                }
            }
        }

        /// <summary>
        /// Gets a human-reable summary of the Dante node SDP descriptor.
        /// </summary>
        /// <returns>
        /// Human-reable summary of the Dante node SDP descriptor.
        /// </returns>
        public override string ToString()
        {
            lock (m_dapiResourceIdLock)
            {
                StringBuilder description = new StringBuilder();

                var sdpGuid = m_guid;

                description.Append("SDP [").Append(NetworkNodeId).Append("][").Append(sdpGuid).Append("]");

                return description.ToString();
            }
        }

        /// <summary>
        /// The Dante node SDP descriptor instance and associated context.
        /// </summary>
        /// <see cref="SolteRen.Browsing.Sdp"/>
        internal static SdpRegistry Instances = new SdpRegistry(IntPtrEqualityComparer.Instance);

        /// <summary>
        /// List of all SDP invalidated instances.
        /// </summary>
        private static List<Sdp> InvalidatedInstances = new List<Sdp>();
    }
}
