/*
 * Carries an authorisation request together with the password attempt and an optional
 * change-password attempt, as an event payload that both the data-contract serialiser and
 * protobuf-net can handle. Values are set once through the constructor and read only through
 * getters; the parameterless constructor leaves every field at its default.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    [DataContract, ProtoContract]
    public class AuthorisationRequestValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private AuthorisationRequest m_authRequest ;
        [DataMember, ProtoMember(2)]
        private string m_passwordAttemptString;
        /// <summary>
        /// Stays null when the caller leaves out the third constructor argument.
        /// </summary>
        [DataMember, ProtoMember(3)]
        private string m_changePasswordAttemptString;

        public AuthorisationRequestValueEventArgs(AuthorisationRequest request, string passwordAttemptString, string changePasswordString = null)
        {
            m_authRequest = request;
            m_passwordAttemptString = passwordAttemptString;
            m_changePasswordAttemptString = changePasswordString;
        }

        // Needed by protobuf-net in order to serialise data contracts
        public AuthorisationRequestValueEventArgs()
        {
        }

        public AuthorisationRequest AuthRequest
        {
            get { return m_authRequest; }
        }

        public string PasswordAttemptString
        {
            get { return m_passwordAttemptString; }
        }

        public string ChangePasswordAttemptString
        {
            get { return m_changePasswordAttemptString; }
        }
    }
}
