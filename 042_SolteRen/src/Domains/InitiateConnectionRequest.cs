namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting a Domain Database Manager to connect
    /// </summary>
    public class InitiateConnectionRequest : RequestWithCallback<InitiateConnectionRequest>
    {
        #region Public Interfaces

        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        /// <param name="username">Gets the username to use to register with the Domain Database Manager</param>
        /// <param name="password">Gets the password to use to register with the Domain Database Manager</param>
        public InitiateConnectionRequest(string username, string password)
        {
            // The credentials are kept as plain strings for the lifetime of this request and are
            // returned unchanged by the properties below.
            m_username = username;
            m_password = password;
        }

        /// <summary>
        /// Gets the username to use to register with the Domain Database Manager
        /// </summary>
        public string Username
        {
            get
            {
                return m_username;
            }
        }

        /// <summary>
        /// Gets password to use to register with the Domain Database Manager
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
        }
        #endregion
        #region Data
        private string m_username;
        private string m_password;
        #endregion
    }
}
