/*
 * Per-connection socket server for the live tablet bridge. It reports a fixed application version
 * and bridge name, checks the client's password against the authentication database and parses the
 * client's capabilities string. It also keeps the App's shared client-connection table current as
 * the connection moves from Connected to Active and ends. A successful login starts the live
 * tablet bridge view models once for this server and replies with a login-response status, after
 * which the client sends its capabilities. SetConnectionStatusMessage adds the selected path's
 * label, or an engineer tag for admin access, to the Active status shown for this connection.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.LiveTabletBridge;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.Severity;
using PRIRORA.TabletBridge;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.ConsoleConfig;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using TabletConnectionStatus = PRIRORA.NetworkTypes.TabletBridge.TabletConnectionStatus;
using TabletConnectionStatusHelper = PRIRORA.NetworkTypes.TabletBridge.TabletConnectionStatusHelper;

namespace PRIRORA.LiveTabletBridge
{
    /// <summary>
    /// Async Server for the Live Tablet Bridge
    /// </summary>
    public class TabletBridgeAsyncServer : AsyncServerSocket
    {
        /// <summary>
        /// Flag to identify if Live view models are initialised
        /// </summary>
        private bool m_vmInitialised;

        #region App Version Contants
        private const UInt16 AppVersionMajor = 6;
        private const UInt16 AppVersionMinor = 0;
        #endregion

        #region Bridge Name
        private const string BridgeName = "TaCoBridge";
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uniqueName"></param>
        public TabletBridgeAsyncServer(string uniqueName) : base(uniqueName)
        {
        }

        /// <summary>
        /// Allow the Tablet Bridge to communicate application version
        /// </summary>
        /// <param name="appVersionMajor"></param>
        /// <param name="appVersionMinor"></param>
        public override void GetApplicationVersionNumber(out ushort appVersionMajor, out ushort appVersionMinor)
        {
            // Both parts come from the constants above and are the same for every connection.
            appVersionMajor = AppVersionMajor;
            appVersionMinor = AppVersionMinor;
        }

        /// <summary>
        /// Provide Bridge Name
        /// </summary>
        /// <returns></returns>
        public override string GetBridgeName()
        {
            return BridgeName;
        }

        /// <summary>
        /// Set up the Live View Models to refresh on connection
        /// </summary>
        public override void InstantiateVMs()
        {
            // The flag makes starting the live bridge a one-time step per server instance, so
            // repeated successful logins on this connection do not start a second bridge.
            if (!m_vmInitialised)
            {
                ((App)App.Current).StartNewLiveTabletBridge(this);
                m_vmInitialised = true;
            }
        }

        /// <summary>
        /// Handle Credential message
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="stream"></param>
		protected override void ProcessClientCredentials(ProtobufDataTypes dataType, MemoryStream stream)
        {
            // Payloads of any other protobuf data type are ignored and get no reply, so the client
            // receives no login response for them.
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperString password = ProtoBuf.Serializer.Deserialize<ProtobufWrapperString>(stream);
                // The check uses the remote IP address and the live tablet bridge component type
                // as well as the password string.
                if (AuthenticationDatabase.Instance.CheckPasswordValidity(RemoteIpAddress, NetworkComponentType.LiveTabletBridge, (string)password.GetValue()))
                {
                    // The record is marked Connected and added to the App's shared table before
                    // the view models start; OnAuthorised later moves it to Active.
                    m_tabletConnectionData.ClientStatus = TabletConnectionStatus.Connected;
                    m_tabletConnectionData.StatusMessage = TabletConnectionStatusHelper.Description(TabletConnectionStatus.Connected);
                    App.AddClientConnectionData(InstanceIdentifier, m_tabletConnectionData);

                    InstantiateVMs();

                    // Send Credentials accepted back to client so it can request capabilities
                    const int status = 0;
                    // Status 0 tells the client the login succeeded, so it can go on to send its
                    // capabilities.
                    ProtobufWrapperInt32 msg = new ProtobufWrapperInt32();
                    msg.SetValue(status);
                    this.SendNewMessage(EMessageEventType.EMET_LoginAttemptResponse, "client", msg);
                }
                else
                {
                    // Status 1 reports a rejected password; in this branch the connection record
                    // is not added to the App table.
                    const int status = 1;
                    ProtobufWrapperInt32 msg = new ProtobufWrapperInt32();
                    msg.SetValue(status);
                    this.SendNewMessage(EMessageEventType.EMET_LoginAttemptResponse, "client", msg);
                }
            }
        }

        /// <summary>
        /// Handle New Client Capabilities
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="stream"></param>
		protected override void ProcessClientCapabilitiesMsg(ProtobufDataTypes dataType, MemoryStream stream)
        {
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperString capabilities = ProtoBuf.Serializer.Deserialize<ProtobufWrapperString>(stream);

                // The payload is expected as four '|'-separated key=value fields in the order
                // maker, X resolution, Y resolution and fader count. Any other field count is
                // traced as an error and nothing is changed.
                string[] vals = ((string)capabilities.GetValue()).Split(new[] { '|' });
                if(vals.Length == 4)
                {
                    // A new capabilities object replaces any earlier one each time a four-field
                    // message arrives.
                    Capabilites = new ClientCapabilites();

                    int index = 0;
                    // Each value starts just after the first '='. For a field "x=1920", IndexOf
                    // gives 1, so pos is 2 and the value is "1920". A field without '=' gives
                    // IndexOf -1 and pos 0, so the whole field is taken.
                    int pos = vals[index].IndexOf('=') + 1;
                    string maker = vals[index++].Substring(pos);

                    pos = vals[index].IndexOf('=') + 1;
                    string resX = vals[index++].Substring(pos);

                    pos = vals[index].IndexOf('=') + 1;
                    string resY = vals[index++].Substring(pos);

                    pos = vals[index].IndexOf('=') + 1;
                    string numFaders = vals[index].Substring(pos);

                    // Send Status Update to connected clients
                    // Fill in client status data
                    m_tabletConnectionData.EndpointMachineName = maker;
                    // Only the maker value goes into the shared connection table; the numeric
                    // fields are stored on Capabilites.
                    App.UpdateClientConnectionData(InstanceIdentifier, m_tabletConnectionData);

                    // Finally set capabilities
                    Capabilites.m_resolutionX = int.Parse(resX);
                    Capabilites.m_resolutionY = int.Parse(resY);
                    Capabilites.m_maxNumFaders = int.Parse(numFaders);
                }
                else
                {
                    m_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled Value Change event - incorrect number of parameters in payload");
                }
            }
        }
        
        /// <summary>
        /// Perform clean up ending this connection.
        /// </summary> 
		protected override void CleanUp()
        {
            // Send Status Update to connected clients
            App.RemoveClientConnectionData(InstanceIdentifier);
        }

        /// <summary>
        /// Event triggered when the Client and Server has been authorised
        /// </summary>
		protected override void OnAuthorised()
        {
            // Authorisation moves the record from Connected to Active and pushes the change to the
            // App table.
            m_tabletConnectionData.ClientStatus = TabletConnectionStatus.Active;
            m_tabletConnectionData.StatusMessage = TabletConnectionStatusHelper.Description(TabletConnectionStatus.Active);
            App.UpdateClientConnectionData(InstanceIdentifier, m_tabletConnectionData);
        }

        /// <summary>
        /// Rewrites the Active status message to name what this tablet controls: the path label, or
        /// an engineer tag when hasAdminAccess is true. The client status itself is left unchanged.
        /// </summary>
        public void SetConnectionStatusMessage(RegularAndRegularity path, bool hasAdminAccess)
        {
            if (!hasAdminAccess)
            {
                var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(path.Regularity, path.Regular);
                // When no label is set, the path's display number is used, formatted with the
                // invariant culture so the text does not depend on the machine's locale.
                var pathLabel = PathLabelsMonitor.GetPathLabel(path.Regularity, path.Regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
                m_tabletConnectionData.StatusMessage = TabletConnectionStatusHelper.Description(TabletConnectionStatus.Active) + $" - {pathLabel}";
            }
            else
            {
                m_tabletConnectionData.StatusMessage = TabletConnectionStatusHelper.Description(TabletConnectionStatus.Active) + " - Engineer";
            }

            // Both branches push the new message to the App table.
            App.UpdateClientConnectionData(InstanceIdentifier, m_tabletConnectionData);
        }
    }
}
