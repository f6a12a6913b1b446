using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static SolteRen.Utils;

namespace SolteRen.Domains
{
    public class DomainHandlerRequest : RequestWithCallback<DomainHandlerRequest>
    {
        public DomainHandlerRequest()
        {
        }
    }

    ///<summary>
    /// Sets a manual Dante Domain Manager to the Domain Handler request.
    ///</summary>
    ///<remarks>
    /// Successful completion of this request is represented by returning DhResult.Success.
    ///</remarks>
    public class SetManualDdmRequest : RequestWithCallback<SetManualDdmRequest>
    {
        private string m_hostnameOrIpAddress;
        private ushort m_port;

        /// <summary>
        /// The values are stored without any checks. Port 0 is accepted here.
        /// </summary>
        public SetManualDdmRequest(string hostnameOrIpAddress, ushort port)
        {
            m_hostnameOrIpAddress = hostnameOrIpAddress;
            m_port = port;
        }

        public string HostnameOrIpAddress { get { return m_hostnameOrIpAddress; } }
        public ushort Port { get { return m_port; } }
    }

    ///<summary>
    /// Connect to the dante domain manager with the given username and password.
    ///</summary>
    ///<remarks>
    /// Successful completion of this request is represented by returning DhResult.Success.
    /// Any other result indicates that the connection attempt failed and the client should
    /// disconnect from the DDM. The appropriate actions to take when a connection attempt fails
    /// are client application specific.
    ///</remarks>
    public class InitiateConnectionRequest : RequestWithCallback<InitiateConnectionRequest>
    {
        private string m_username;
        private string m_password;

        /// <summary>
        /// The password is held as a plain string for the lifetime of the request.
        /// </summary>
        public InitiateConnectionRequest(string username, string password)
        {
            m_username = username;
            m_password = password;
        }

        public string Username     { get { return m_username; } }
        public string Password     { get { return m_password; } }
    }

    ///<summary>
    /// Get the domain data for all accessible Dante Domains from the Dante Domain Manager.
    ///</summary>
    ///<remarks>
    /// Successful completion of this request is represented by returning DhResult.Success.
    /// Any other result indicates that an error occurred and the client should disconnect
    /// from the DDM. The appropriate actions to take when a request fails are client application
    /// specific.
    ///</remarks>
    public class GetDomainDataRequest : RequestWithCallback<GetDomainDataRequest>
    {
        private List<DanteDomainInfo> m_domainData;
        public GetDomainDataRequest()
        {
            // DomainData stays null until results are set, so null means "not yet filled in", as
            // opposed to an empty list.
            m_domainData = null;
        }

        public List<DanteDomainInfo> DomainData { get { return m_domainData; } }

        internal void SetDomainData(List<DanteDomainInfo> domainData)
        {
            m_domainData = domainData;
        }
    }

    public class GetCurrentDomainInfoRequest : RequestWithCallback<GetCurrentDomainInfoRequest>
    {
        private DanteDomainInfo m_currentDomainInfo;
        public GetCurrentDomainInfoRequest()
        {
            // CurrentDomainInfo stays null until results are set.
            this.m_currentDomainInfo = null;
        }

        public DanteDomainInfo CurrentDomainInfo
        {
            get { return this.m_currentDomainInfo; }
        }

        internal void SetCurrentDomainInfo(DanteDomainInfo domainInfo)
        {
            this.m_currentDomainInfo = domainInfo;
        }
    }


    ///<summary>
    /// Sets the CurrentDomain with the name and/or uuid as specified.
    ///</summary>
    ///<remarks>
    /// Setting the CurrentDomain with this call will cause device/domain/subscription details to be
    /// exchange with the DomainRouting APIs that were registered to the DomainManager.
    /// Successful completion of this request is represented by returning DhResult.Success.
    ///</remarks>
    public class SetCurrentDomainRequest : RequestWithCallback<SetCurrentDomainRequest>
    {
        private string m_domainName;
        private DanteDomainUuid m_domainUuid;

        public SetCurrentDomainRequest(DanteDomainUuid domainUuid)
        {
            // The domain is selected by uuid only, so the name is left empty.
            m_domainName = String.Empty;
            m_domainUuid = domainUuid;
        }
        public SetCurrentDomainRequest(string domainName)
        {
            m_domainName = domainName;
            // The domain is selected by name only, so the uuid is set to None.
            m_domainUuid = DanteDomainUuid.None;
        }

        public string DomainName    { get { return m_domainName; } }
        public DanteDomainUuid DomainUuid { get { return m_domainUuid; } }
    }

    ///<summary>
    /// A request to determine whether the current client has write permissions for the specified
    /// capability on the specified device. This is true if the client is indicated to have either
    /// read &amp; write or full access for this capability on the given device. Other capabilities
    /// do not affect this result.
    ///</summary>
    ///<remarks>
    /// Returns true if the current client has write permission for the specified Capability on
    /// the specified device, within the current Domain otherwise false.
    ///</remarks>
    public class QueryWritePermissionRequest : RequestWithCallback<QueryWritePermissionRequest>
    {
        private DanteCapability m_capability;
        private string m_deviceName;
        private bool m_hasWritePermission;

        public QueryWritePermissionRequest(DanteCapability capability, string deviceName)
        {
            m_capability = capability;
            m_deviceName = deviceName;
            // Defaults to no permission until the result is set.
            m_hasWritePermission = false;
        }

        public DanteCapability Capability    { get { return m_capability; } }
        public string DeviceName    { get { return m_deviceName; } }
        public bool   HasWritePermission
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_hasWritePermission; }
        }

        internal void SetHasWritePermission([MarshalAs(UnmanagedType.U1)] bool value)
        {
            m_hasWritePermission = value;
        }
    }
}
