/*
 * Carries the result of an authorisation request, pairing the request that was answered with its
 * response value and a message for the user, as a serialisable event payload. Fields are set only
 * through the constructor and read through getters.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    [DataContract, ProtoContract]
    public class AuthorisationResponseValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private AuthorisationRequestResponse m_requestResponse;
        [DataMember, ProtoMember(2)]
        private AuthorisationRequest m_request;
        [DataMember, ProtoMember(3)]
        private string m_userMessage;

        /// <summary>
        /// Builds a new instance on every access, with both enums at None and an empty message, so
        /// callers never share one placeholder object.
        /// </summary>
        public static AuthorisationResponseValueEventArgs None
        {
            get { return new AuthorisationResponseValueEventArgs(AuthorisationRequest.None, AuthorisationRequestResponse.None, ""); }
        }

        public AuthorisationResponseValueEventArgs(AuthorisationRequest request, AuthorisationRequestResponse response, string userMessage)
        {
            m_request = request;
            m_requestResponse = response;
            m_userMessage = userMessage;
        }

        // Needed by protobuf-net in order to serialise data contracts
        public AuthorisationResponseValueEventArgs()
        {
        }

        public AuthorisationRequestResponse RequestResponse
        {
            get { return m_requestResponse; }
        }

        public AuthorisationRequest Request
        {
            get { return m_request; }
        }

        public string UserMessage
        {
            get { return m_userMessage; }
        }
    }
}
