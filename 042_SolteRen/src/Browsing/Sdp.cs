/*
 * Snapshots of the session-level and per-media fields of a native SDP descriptor, read once in
 * each constructor. Text is copied into managed strings and numbers into fields, so the objects do
 * not depend on the descriptor afterwards. Sdp.Refresh builds one SessionData and one MediaData
 * for each media description index.
 */
using System;

namespace SolteRen.Browsing
{
    public partial class Sdp
    {
        public class SessionData
        {
            string m_originatorUserName;
            UInt64 m_id;
            UInt32 m_originatorIpAddress;
            string m_name;
            string m_information;
            UInt32 m_connectionAddress;
            DanteClockGrandmasterUuid m_networkClockReference;
            string m_networkClockSubdomain;
            UInt16 m_streamNumChannels;
            UInt16 m_streamEncoding;
            UInt32 m_streamSampleRate;
            UInt16 m_streamPort;
            byte m_streamPayloadType;

            /// <summary>
            /// Optional text fields that come back null become string.Empty. A null clock reference
            /// becomes DanteClockGrandmasterUuid.Empty.
            /// </summary>
            internal unsafe SessionData(dante_sdp_descriptor* danteSdpDescriptor)
            {
                m_originatorUserName = new string(Module1.dante_sdp_get_origin_username(danteSdpDescriptor));
                m_id = Module1.dante_sdp_get_session_id(danteSdpDescriptor);
                m_originatorIpAddress = Module1.dante_sdp_get_origin_addr(danteSdpDescriptor);
                var sessionName = Module1.dante_sdp_get_session_name(danteSdpDescriptor);
                m_name = sessionName != null ? new string(sessionName) : string.Empty;
                var sessionInformation = Module1.dante_sdp_get_session_information(danteSdpDescriptor);
                m_information = sessionInformation != null ? new string(sessionInformation) : string.Empty;
                m_connectionAddress = Module1.dante_sdp_get_session_conn_addr(danteSdpDescriptor);
                var networkClockRef = Module1.dante_sdp_get_network_clock_ref(danteSdpDescriptor);
                // Dereferencing copies the native struct value into the new identifier.
                m_networkClockReference = networkClockRef != null ? new DanteClockGrandmasterUuid(*networkClockRef) : DanteClockGrandmasterUuid.Empty;
                var networkClockSubdomain = Module1.dante_sdp_get_network_clock_ref_domain(danteSdpDescriptor);
                // The cast to sbyte* selects the string constructor for 8-bit characters, which
                // converts them with the system's default encoding.
                m_networkClockSubdomain = networkClockSubdomain != null
                    ? new string((sbyte*) networkClockSubdomain)
                    : string.Empty;
                m_streamNumChannels = Module1.dante_sdp_get_stream_num_chans(danteSdpDescriptor);
                m_streamEncoding = Module1.dante_sdp_get_stream_encoding(danteSdpDescriptor);
                m_streamSampleRate = Module1.dante_sdp_get_stream_sample_rate(danteSdpDescriptor);
                m_streamPort = Module1.dante_sdp_stream_get_port(danteSdpDescriptor);
                m_streamPayloadType = Module1.dante_sdp_get_stream_payload_type(danteSdpDescriptor);
            }
            
            public string OriginatorUserName => m_originatorUserName;

            public UInt64 Id => m_id;

            public string Name => m_name;

            public string Information => m_information;

            public DanteClockGrandmasterUuid NetworkClockReference => m_networkClockReference;

            public string NetworkClockSubdomain => m_networkClockSubdomain;
            
            public UInt16 StreamNumChannels => m_streamNumChannels;

            public UInt16 StreamEncoding => m_streamEncoding;

            public UInt32 StreamSampleRate => m_streamSampleRate;

            public UInt16 StreamPort => m_streamPort;

            public byte StreamPayloadType => m_streamPayloadType;
        }

        /// <summary>
        /// Fields of one media description, chosen by index. Refresh passes each index from 0 up to
        /// the descriptor's media description count minus one.
        /// </summary>
        public class MediaData
        {
            string m_id;
            UInt32 m_clockOffset;
            string m_title;
            UInt32 m_connectionAddress;
            UInt16 m_port;

            internal unsafe MediaData(dante_sdp_descriptor* danteSdpDescriptor, byte index)
            {
                var mDescriptorId = Module1.dante_sdp_get_mdesc_id(danteSdpDescriptor, index);
                // A null id or title becomes string.Empty.
                m_id = mDescriptorId != null ? new string(mDescriptorId) : string.Empty;
                m_clockOffset = Module1.dante_sdp_get_mdesc_clock_offset(danteSdpDescriptor, index);
                var mDescriptorTitle = Module1.dante_sdp_get_mdesc_title(danteSdpDescriptor, index);
                m_title = mDescriptorTitle != null ? new string(mDescriptorTitle) : string.Empty;
                m_connectionAddress = Module1.dante_sdp_get_mdesc_conn_addr(danteSdpDescriptor, index);
                m_port = Module1.dante_sdp_get_mdesc_stream_port(danteSdpDescriptor, index);
            }

            public string Id => m_id;

            public UInt32 ClockOffset => m_clockOffset;

            public string Title => m_title;

            public UInt16 Port => m_port;
        }
    }
}
