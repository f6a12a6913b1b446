/*
 * Tracks the live tablet bridge's tablet clients in static tables keyed by instance id. Caretakers
 * wrap each socket, connection data feeds a controller list sent to displays, and a per-IP cache
 * lets a returning device reuse its last accepted command. StartNewLiveTabletBridge registers a
 * caretaker. The Add, Update and Remove methods keep the connection table in step and resend the
 * whole list through s_controlConnDisplayFunc, so CreateControllerConnectionAssignerFunctions must
 * run before any of them. ControllerSet applies accept or disconnect commands, and switching the
 * connectivity mode to Internal disconnects every socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.TabletBridge;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.RalneRen.Platform.SettingsViewer;


namespace PRIRORA.LiveTabletBridge
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// AppStartup hands all startup work to this object.
        /// </summary>
        private LiveTabletBridgeApp LiveTabletBridgeApp { get; } = new LiveTabletBridgeApp();

        /// <summary>
        /// Keyed by each caretaker's InstanceIdentifier. s_allTabletConnections uses the same ids,
        /// so a caretaker and its connection data are matched by key.
        /// </summary>
        private static readonly Dictionary<int, ExternalCommsCaretaker> s_caretakers = new Dictionary<int, ExternalCommsCaretaker>();
        private static readonly Dictionary<int, TabletConnectionData> s_allTabletConnections = new Dictionary<int, TabletConnectionData>();

        /// <summary>
        /// Keyed by remote TCP address. An entry is written when a connection with a non-empty
        /// address is accepted, and it is removed only by an explicit DisconnectConnection command.
        /// </summary>
        private static readonly Dictionary<string, ReauthorisationEntry> s_deviceAuthorisations = new Dictionary<string, ReauthorisationEntry>();

        /// <summary>
        /// Runs TempestApp's static setup before any static member of App is first used.
        /// </summary>
        static App() { TempestApp.PerformStaticInit(); }

        //
        // ==================================================================================
        // Initialisation
        // ==================================================================================
        //

        private void AppStartup(object sender, StartupEventArgs e)
        {
            LiveTabletBridgeApp.AppStartup(this, sender, e);
        }

        /// <summary>
        /// Assigned in CreateControllerConnectionAssignerFunctions and read by
        /// UpdateControllersList, which dereferences it without a null check.
        /// </summary>
        private static TabletConnectionAssignerFunction s_controlConnDisplayFunc;

        /// <summary>
        /// 1 × 60 × 30 = 1800 seconds, so a device returning from the same IP within thirty minutes
        /// is re-accepted with its earlier command.
        /// </summary>
        const int RejoinWithPriorAuthorisationWindowSecs = 1 *   /*sec*/
                                                           60 *  /*min*/
                                                           30;   /*mins*/

        /// <summary>
        /// Creates two PerConsole functions and keeps only the first, which UpdateControllersList
        /// uses to push the list. The second routes display choices into ControllerSet.
        /// </summary>
        public void CreateControllerConnectionAssignerFunctions()
        {
            s_controlConnDisplayFunc = new TabletConnectionAssignerFunction("ControllerConnFunc",
                                                                            AssignerRegularity.PerConsole, 0, 0,
                                                                            ControllerDisplayChanged);
            new TabletConnectionAssignerFunction("Controller Set",
                                                 AssignerRegularity.PerConsole, 0, 0,
                                                 ControllerSet);

            FunctionViewerControl currentModeFunctionViewer = ConnectivityModeSettingViewer.TheSettingsViewer.CurrentMode;
            currentModeFunctionViewer.ValueChanged += CurrentModeOnValueChanged;
        }

        private void CurrentModeOnValueChanged(object o, EventArgs e)
        {
            // Only a change to Internal acts; any other mode leaves connections open.
            if (ConnectivityModeSettingViewer.TheSettingsViewer.CurrentMode.GetValue() == ConnectivityMode.Internal)
            {
                ShutdownAllConnections();
            }
        }

        /// <summary>
        /// Any older caretaker whose stored data has the same tablet IP is disconnected, but its
        /// table entry is left in place. The new data is then stored, the list is republished, and
        /// the connection is either auto-accepted or given a cached authorisation. Dictionary.Add
        /// throws if instanceId is already present.
        /// </summary>
        public static void AddClientConnectionData(int instanceId, TabletConnectionData updatedData)
        {
            int existingClientId = -1;

            foreach (KeyValuePair<int, TabletConnectionData> kvp in s_allTabletConnections)
            {
                if (kvp.Value.TabletIpAddress == updatedData.TabletIpAddress)
                {
                    existingClientId = kvp.Key;
                    break;
                }
            }

            // -1 means no stored connection had this IP.
            if (existingClientId > -1)
            {
                if (s_caretakers.ContainsKey(existingClientId))
                {
                    s_caretakers[existingClientId].GetAsyncServer().Disconnect();
                }
            }

            s_allTabletConnections.Add(instanceId, new TabletConnectionData(updatedData));

            UpdateControllersList();

            // The auto-accept path sends AcceptConnection with PerConsole and regular 0, which
            // makes ControllerSet turn on admin mode.
            if (ProcessUtil.AllowTaCoAutoConnectAsEngineer)
            {
                TabletConnectionData tcd = s_allTabletConnections[instanceId];
                if (tcd != null)
                {
                    ControllerSet(new TabletCommandValueEventArgs(tcd, AssignerRegularity.PerConsole,
                                                                  0, TabletConnectionCommand.AcceptConnection));
                }
            }
            else
            {
                // A cached command is replayed only if a caretaker exists for this id, its remote
                // address is non-empty, and that address has an unexpired entry. Example: a device
                // disconnects (RemoveClientConnectionData restarts its countdown) and returns 20
                // minutes later. 1200 < 1800, so its earlier command is applied again.
                string remoteClientIp = null;
                if (s_caretakers.TryGetValue(instanceId, out ExternalCommsCaretaker caretaker))
                {
                    remoteClientIp = caretaker?.GetAsyncServer()?.GetRemoteTcpAddress();
                }

                if ((string.IsNullOrEmpty(remoteClientIp) == false) && s_deviceAuthorisations.ContainsKey(remoteClientIp) && s_deviceAuthorisations[remoteClientIp].HasExpired() == false)
                {
                    ControllerSet(s_deviceAuthorisations[remoteClientIp].Command);
                }
            }
        }


        /// <summary>
        /// Unknown ids are not added, but the list is republished anyway.
        /// </summary>
        public static void UpdateClientConnectionData(int instanceId, TabletConnectionData updatedData)
        {
            if (s_allTabletConnections.ContainsKey(instanceId))
            {
                s_allTabletConnections[instanceId] = new TabletConnectionData(updatedData);
            }

            UpdateControllersList();
        }


        /// <summary>
        /// Remove ignores unknown ids, and the caretaker stays in s_caretakers. Restarting the
        /// countdown here makes the 1800-second rejoin window begin at the disconnect.
        /// </summary>
        public static void RemoveClientConnectionData(int instanceId)
        {
            s_allTabletConnections.Remove(instanceId);

            UpdateControllersList();

            if (s_caretakers.ContainsKey(instanceId))
            {
                ExternalCommsCaretaker caretaker = s_caretakers[instanceId];

                if (caretaker?.GetAsyncServer() != null)
                {
                    string remoteClientIp = caretaker.GetAsyncServer().GetRemoteTcpAddress();
                    if ((string.IsNullOrEmpty(remoteClientIp) == false) && s_deviceAuthorisations.ContainsKey(remoteClientIp))
                    {
                        s_deviceAuthorisations[remoteClientIp].ResetExpiryCountdown();
                    }
                }
            }
        }


        /// <summary>
        /// Sends the full current list every time, in dictionary enumeration order.
        /// </summary>
        private static void UpdateControllersList()
        {
            var allConnections = s_allTabletConnections.Select(d => d.Value).ToList();
            s_controlConnDisplayFunc.SendToDisplays(new TabletDataValueEventArgs(allConnections));
        }


        /// <summary>
        /// InstanceIdentifier must be unique across caretakers, or Add throws.
        /// </summary>
        public void StartNewLiveTabletBridge(TabletBridgeAsyncServer tabletInstance)
        {
            ExternalCommsCaretaker t = new LiveTabletBridgeCaretaker();
            t.Initialise(tabletInstance);
            s_caretakers.Add(t.InstanceIdentifier, t);
        }

        private void ControllerDisplayChanged(TabletDataValueEventArgs controllerArgs)
        {
        }

        /// <summary>
        /// Only TabletCommandValueEventArgs is acted on. The first connection's IP selects the
        /// first matching stored entry. If none matches, id -1 is looked up in s_caretakers.
        /// </summary>
        private static void ControllerSet(TabletDataValueEventArgs controller)
        {
            if (controller is TabletCommandValueEventArgs cmdEvtArgs)
            {
                // First() throws if Connections is empty.
                TabletConnectionData data = cmdEvtArgs.Connections.First();

                if (data == null)
                {
                    return;
                }

                int existingClientId = -1;

                foreach (KeyValuePair<int, TabletConnectionData> kvp in s_allTabletConnections)
                {
                    if (kvp.Value.TabletIpAddress == data.TabletIpAddress)
                    {
                        existingClientId = kvp.Key;
                        break;
                    }
                }

                if (cmdEvtArgs.Command == TabletConnectionCommand.DisconnectConnection)
                {
                    if (s_caretakers.ContainsKey(existingClientId))
                    {
                        AsyncServerSocket tabletSocket = s_caretakers[existingClientId].GetAsyncServer();

                        // Dropping the cached authorisation before disconnecting leaves
                        // RemoveClientConnectionData nothing to reset, so a device disconnected
                        // this way must be accepted again.
                        if (s_deviceAuthorisations.ContainsKey(tabletSocket.GetRemoteTcpAddress()))
                        {
                            s_deviceAuthorisations.Remove(tabletSocket.GetRemoteTcpAddress());
                        }                            
                                                      
                        tabletSocket.Disconnect();
                    }
                }
                else if (cmdEvtArgs.Command == TabletConnectionCommand.AcceptConnection)
                {                    
                    if (s_caretakers.ContainsKey(existingClientId))
                    {
                        ExternalCommsCaretaker asyncServerCaretaker = s_caretakers[existingClientId];
                        AsyncServerSocket asyncServer = asyncServerCaretaker.GetAsyncServer();
                        LiveTabletRootVm vmForTabletInstance = asyncServerCaretaker.RootViewModel as LiveTabletRootVm;
                        if (asyncServer != null && vmForTabletInstance != null)
                        {
                            // Admin mode is set only for PerConsole commands, and it is set before
                            // the assignability check.
                            vmForTabletInstance.SetAdminMode(cmdEvtArgs.Regularity == AssignerRegularity.PerConsole);

                            // A refusal returns before SetAsAuthorised, so the socket stays
                            // unauthorised and nothing is cached.
                            if (vmForTabletInstance.CanAssignRegularityRegular(cmdEvtArgs.Regularity, cmdEvtArgs.Regular) == false)
                            {
                                return;
                            }

                            // The socket is authorised before the initial selection and status
                            // message are sent.
                            asyncServer.SetAsAuthorised();

                            vmForTabletInstance.OnChooseInitialAuxSelection(cmdEvtArgs.Regularity,
                                                                            cmdEvtArgs.Regular);

                            (asyncServer as TabletBridgeAsyncServer)?.SetConnectionStatusMessage(
                                new RegularAndRegularity(cmdEvtArgs.Regularity, cmdEvtArgs.Regular),
                                vmForTabletInstance.AdminMode);

                            // add to cache of allowed devices it it has IP address
                            if (asyncServer.GetRemoteTcpAddress().Length > 0)
                            {
                                // Overwrites any earlier entry for this IP. The whole command is
                                // stored, so a rejoin replays the same regularity and regular.
                                s_deviceAuthorisations[asyncServer.GetRemoteTcpAddress()] = new ReauthorisationEntry(cmdEvtArgs, RejoinWithPriorAuthorisationWindowSecs);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Matches by reference and disconnects every caretaker sharing that view model.
        /// </summary>
        public static void StopServerByLiveTabletRootVm(BaseRootViewModel rootVm)
        {
            foreach (KeyValuePair<int, ExternalCommsCaretaker> caretaker in s_caretakers)
            {
                if (caretaker.Value != null && caretaker.Value.RootViewModel == rootVm)
                {
                    caretaker.Value.GetAsyncServer()?.Disconnect();
                }
            }
        }


        /// <summary>
        /// Sockets are collected first, so each Disconnect runs after enumeration of s_caretakers
        /// has finished.
        /// </summary>
        public static void ShutdownAllConnections()
        {
            var asyncServerSockets = new List<AsyncServerSocket>();

            foreach (KeyValuePair<int, ExternalCommsCaretaker> caretaker in s_caretakers)
            {
                if (caretaker.Value != null)
                {
                    asyncServerSockets.Add(caretaker.Value.GetAsyncServer());
                }
            }

            foreach (AsyncServerSocket asyncServerSocket in asyncServerSockets)
            {
                asyncServerSocket?.Disconnect();
            }
        }
    }
}
