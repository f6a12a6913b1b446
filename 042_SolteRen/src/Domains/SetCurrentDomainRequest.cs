using System;

namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting a Domain Database Manager to change the current domain
    /// </summary>
    public class SetCurrentDomainRequest : RequestWithCallback<SetCurrentDomainRequest>
    {
        #region Public Interfaces
        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        /// <param name="domainUuid">Uuid of the domain to change to</param>
        public SetCurrentDomainRequest(DanteDomainUuid domainUuid)
        {
            // Exactly one of name or uuid identifies the target: the uuid form leaves the name
            // empty.
            m_domainName = String.Empty;
            m_domainUuid = domainUuid;
        }

        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        /// <param name="domainName">Name of the domain to change to</param>
        public SetCurrentDomainRequest(string domainName)
        {
            m_domainName = domainName;
            // The name form uses the shared None uuid to mark that no uuid was given, so handlers
            // can tell which constructor was used.
            m_domainUuid = DanteDomainUuid.None;
        }

        /// <summary>
        /// Gets the name of the domain to change to
        /// </summary>
        public string DomainName
        {
            get
            {
                return m_domainName;
            }
        }

        /// <summary>
        /// Gets the Uuid of the domain to change to
        /// </summary>
        public DanteDomainUuid DomainUuid
        {
            get
            {
                return m_domainUuid;
            }
        }
        #endregion

        #region Data
        string m_domainName;
        DanteDomainUuid m_domainUuid;       
        #endregion
    }
}
