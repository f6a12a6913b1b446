using System.Collections.Generic;

namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting Domain Database Manager to provide information regarding
    /// Dante domains that have been discovered
    /// </summary>
    public class GetDomainDataRequest : RequestWithCallback<GetDomainDataRequest>
    {
        #region Public Interfaces
        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        public GetDomainDataRequest()
        {
            // Null until SetDomainData is called, so callers must treat null as no result yet
            // rather than an empty list.
            m_domainData = null;
        }

        /// <summary>
        /// Gets the discovered domain data
        /// </summary>
        public List<DanteDomainInfo> DomainData
        {
            get
            {
                return m_domainData;
            }
        }
        #endregion
        #region Infrastructure
        internal void SetDomainData(List<DanteDomainInfo> domainData)
        {
            // The list is stored by reference, not copied, so later changes to it are visible
            // through DomainData.
            m_domainData = domainData;
        }
        #endregion
        #region Data
        private List<DanteDomainInfo> m_domainData;
        #endregion
    }
}
