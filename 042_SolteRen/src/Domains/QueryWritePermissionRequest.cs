namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting a Domain Database Manager to determine if a capability
    /// for a given device is permitted to be written
    /// </summary>
    public class QueryWritePermissionRequest : RequestWithCallback<QueryWritePermissionRequest>
    {
        #region Public Interfaces
        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        /// <param name="capability">The capability that we would like to check permission for</param>
        /// <param name="deviceName">The name of the device that is having the capability checked</param>
        public QueryWritePermissionRequest(DanteCapability capability, string deviceName)
        {
            m_capability = capability;
            m_deviceName = deviceName;
            // Defaults to denied, so a request whose result is never set reads as having no write
            // permission.
            m_hasWritePermission = false;
        }

        /// <summary>
        /// Gets the capability
        /// </summary>
        public DanteCapability Capability
        {
            get
            {
                return m_capability;
            }
        }

        /// <summary>
        /// Gets the name of the device associated with the capability
        /// </summary>
        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }

        /// <summary>
        /// Gets whether the capability is permitted to have write access on the device
        /// </summary>
        public bool HasWritePermission
        {
            get
            {
                return m_hasWritePermission;
            }
        }

        /// <summary>
        /// Internal so only the handler can record the answer; callers read it through
        /// HasWritePermission.
        /// </summary>
        internal void SetHasWritePermission(bool value)
        {
            m_hasWritePermission = value;
        }

        #endregion
        #region Data
        private DanteCapability m_capability;
        private string m_deviceName;
        private bool m_hasWritePermission;
        #endregion
    }
}
