namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting a Domain Database Manager to provide information regarding
    /// the current registration domain
    /// </summary>
    public class GetCurrentDomainInfoRequest : RequestWithCallback<GetCurrentDomainInfoRequest>
    {
        #region Public Interfaces
        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        public GetCurrentDomainInfoRequest()
        {
            // Null until the handler supplies a result, so readers must check for null before use.
            m_currentDomainInfo = null;
        }

        /// <summary>
        /// Gets information regarding the current registration domain
        /// </summary>
        public DanteDomainInfo CurrentDomainInfo
        {
            get
            {
                return m_currentDomainInfo;
            }
        }
        #endregion
        #region Infrastructure
        internal void SetCurrentDomainInfo(DanteDomainInfo domainInfo)
        {
            m_currentDomainInfo = domainInfo;
        }
        #endregion
        #region Data
        private DanteDomainInfo m_currentDomainInfo;
        #endregion
    }
}
