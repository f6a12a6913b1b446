/*
 * Keeps per-machine, per-component authentication state for this process and runs the client side
 * of a handshake with a remote authentication service over duplex connections.
 * AuthenticateWithComponent gets or reopens a connection through GetClientForComponent and asks
 * the remote end for its protocol version. It then subscribes and tries a cached key, and failing
 * that it requests a new key with or without a password, recording each answer in the information
 * table. Two dictionaries share one composite key, the IP address text followed directly by the
 * component type name: m_clients holds open connections and m_clientInformation holds what has
 * been learned about each peer. Table changes are announced through ClientsUpdated on a pool
 * thread, and remote disconnect requests (HandlePleaseDisconnect) and faults
 * (OnClientFaultedOrClosed) both drop the connection and can raise PleaseDisconnect.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace PRIRORA.NetworkAuthentication
{
    /// <summary>
    /// Access normally goes through Instance, but the constructor is public, so any extra instance
    /// would hold its own tables and run AddTerminalCommands again.
    /// </summary>
    public class NetworkAuthenticationClient
    {
        // Singleton instance.
        static readonly Lazy<NetworkAuthenticationClient> s_lazy = new();
        public static NetworkAuthenticationClient Instance { get { return s_lazy.Value; } }
        // Severity trace source.
        static readonly SeverityTraceSource s_trace = new("NetworkAuthenticationClient", SourceLevels.Warning);
        /// <summary>
        /// Shared cryptographic generator, used in this class only by GetNewSessionId.
        /// </summary>
        static readonly RandomNumberGenerator s_random = RandomNumberGenerator.Create();

        /// <summary>
        /// Raised synchronously when a password is required, no valid one is stored and no diag
        /// password is set; a password given later through AddOrReplacePassword is tried on the
        /// next AuthenticateWithComponent call.
        /// </summary>
        public event EventHandler<PasswordNeededEventArgs> PasswordNeeded = null;
        /// <summary>
        /// Raised only when the message text differs from the previous one; see
        /// TryRaiseAuthenticationMessageChanged.
        /// </summary>
        public event EventHandler<MsgEventArgs> AuthenticationMessageChanged = null;
        /// <summary>
        /// Carries only the remote IP address, not the component type, so handlers cannot tell
        /// which component on that machine went away.
        /// </summary>
        public event EventHandler<DisconnectEventArgs> PleaseDisconnect = null;
        /// <summary>
        /// Raised from a pool thread with a snapshot list of the information entries, so handlers
        /// may run after later changes and concurrently with other calls.
        /// </summary>
        public event EventHandler<AuthenticationClientsUpdatedEventArgs> ClientsUpdated = null;

        /// <summary>
        /// Per-peer state such as key, password, version, session id and flags; entries outlive
        /// their connections until CloseConnection removes them.
        /// </summary>
        readonly Dictionary<string, AuthenticatingClientInformation> m_clientInformation = new();
        /// <summary>
        /// Live connections under the same composite key; an entry is added only once the
        /// connection reports ConnectedOk, and is removed on close, fault or reconnect.
        /// </summary>
        readonly Dictionary<string, DuplexManagedClient<IAuthenticationService, IAuthenticationServiceCallback>> m_clients = new();
        /// <summary>
        /// Last message passed on by TryRaiseAuthenticationMessageChanged, kept only to suppress
        /// repeats.
        /// </summary>
        MsgEventArgs m_lastMessge = null;
        /// <summary>
        /// Password set from the terminal; when not null it is stored as the peer's password
        /// instead of raising PasswordNeeded.
        /// </summary>
        string m_diagPassword = null;

        // Constructor.
        public NetworkAuthenticationClient()
        {
            // Registers the AuthClient commands with the shared interpreter each time an instance
            // is built.
            AddTerminalCommands();
        }

        /// <summary>
        /// Raises PleaseDisconnect on the caller's thread; both callers invoke it from inside
        /// Task.Run.
        /// </summary>
        void RaisePleaseDisconnect(string ipAddress)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RaisePleaseDisconnect: Raise for {0}", ipAddress);
            PleaseDisconnect?.Invoke(this, new DisconnectEventArgs() { IpAddress = ipAddress });
        }

        // If we get a pleaset_disconnect callback then we are authenticated with another
        // server and it wants us to disconnect. Most likely cause - user went through the
        // authentication console app, selected a client then clicked the disconnect button.
        // We have to close down our client within the context of a different Task, so can't
        // do it from the DuplexManagedClient callback. 
        // Raise an event to say we've been disconnected by the other end, remove the client
        // on this side, and remove the client from the list of clients we have.
        internal void HandlePleaseDisconnect(string ipAddress, string networkComponentType)
        {
            // The event is raised before CloseConnection, so handlers still see the connection in
            // m_clients; exceptions are traced and not rethrown.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("HandlePleaseDisconnect");
                    RaisePleaseDisconnect(ipAddress);
                    CloseConnection(ipAddress, networkComponentType);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "HandlePleaseDisconnect: Got exception {0}", e);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// Each call queues its own task, so several updates may be delivered out of order, and the
        /// snapshot reflects the table when the task runs, not when the change was made.
        /// </summary>
        void RaiseClientsUpdated()
        {
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RaiseClientsUpdated");
                    // Copying the delegate first avoids a race with an unsubscribe between the
                    // null check and the call.
                    var raise = ClientsUpdated;
                    if (raise != null)
                    {
                        List<AuthenticatingClientInformation> clients;
                        // The snapshot is taken under the lock and the handler runs outside it, so
                        // handlers can call back into methods that lock m_clientInformation, even
                        // though callers often hold that lock while queuing this task.
                        lock (m_clientInformation)
                            clients = m_clientInformation.Values.ToList();
                        raise(this, new AuthenticationClientsUpdatedEventArgs(clients));
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RaiseClientsUpdated: Exception: {0}", e);
                    // When process policy says unhandled exceptions terminate, the exception is
                    // rethrown out of the task; otherwise it is only traced.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        // Is the client connected to an authentication server..
        public bool ConnectedAndAuthenticating(string ipAddress, NetworkComponentType networkComponentType)
        {
            lock (m_clients)
            {
                // True only when a connection object is stored for the pair; this does not check
                // ConnectedOk or whether a key was obtained.
                return m_clients.ContainsKey(ipAddress + networkComponentType.ToString());
            }
        }

        /// <summary>
        /// The component type arrives as a string and must equal NetworkComponentType.ToString()
        /// for the composite key to match. Sends Unsubscribe to peers of version 7 or later, then
        /// closes and removes the connection, removes the information entry and announces the
        /// change; the information entry is removed even when no connection was found.
        /// </summary>
        public void CloseConnection(string ipAddress, string networkComponentType)
        {
            // Read before m_clients is taken, so the two locks are never held in the reverse order
            // to InformationCmd.
            AuthenticatingClientInformation clientInformation;
            lock (m_clientInformation)
                m_clientInformation.TryGetValue(ipAddress + networkComponentType, out clientInformation);
            lock (m_clients)
            {
                try
                {
                    if (m_clients.TryGetValue(ipAddress + networkComponentType, out var client))
                    {
                        try
                        {
                            if (clientInformation != null)
                            {
                                // Version 7 peers are the ones that subscribe with a session id,
                                // and they are told of the close only while the channel still
                                // works.
                                if (clientInformation.Version >= 7 && client.ConnectedOk) //tell component about unexpected client close/abort
                                {
                                    // ClientLock keeps this call from interleaving with an
                                    // AuthenticateWithComponent that is running on the same
                                    // connection.
                                    lock (client.ClientLock)
                                    {
                                        client.Client.Unsubscribe(HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(), NetworkDatabase.Instance.ComponentType.ToString());
                                    }
                                }
                            }
                            // Deduplicated by text, so closing several connections in a row with
                            // no other message in between shows the warning once.
                            TryRaiseAuthenticationMessageChanged(new WarningMsgEventArgs("Disconnected from remote machine.", MsgAssignerArgs.StatusMessageDuration.Long, default));
                            client.Close();
                        }
                        catch (Exception e)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Exception closing connection: {0}", e);
                        }
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Remove client for IP address {0} component {1}", ipAddress, networkComponentType);
                        // Removal happens even if closing threw, so a broken connection does not
                        // stay in the table.
                        m_clients.Remove(ipAddress + networkComponentType);
                    }
                    else
                        s_trace.TraceEvent(TraceEventType.Error, 0, "HandlePleaseDisconnect: Could not find client IP address {0} component {1}", ipAddress, networkComponentType);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "HandlePleaseDisconnect: Exception removing client: {0}", e);
                }
            }
            // Runs after the m_clients lock is released, keeping the two locks un-nested here.
            RemoveInformation(ipAddress, networkComponentType);
            RaiseClientsUpdated();
        }

        /// <summary>
        /// Removes the whole entry, so the key, password, session id and flags are forgotten and
        /// the next authentication starts from scratch.
        /// </summary>
        void RemoveInformation(string ipAddress, string networkComponentType)
        {
            lock (m_clientInformation)
            {
                m_clientInformation.Remove(ipAddress + networkComponentType);
            }
        }

        /// <summary>
        /// The AddOrReplace helpers share one pattern: update the field on an existing entry, or
        /// create a new entry holding just that field with everything else at defaults. This one
        /// records the key issued by the peer and announces the change.
        /// </summary>
        void AddOrReplaceKey(string ipAddress, NetworkComponentType componentType, int key)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.Key = key;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { Key = key });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Stores the peer-assigned connection index, which may be null, and announces the change.
        /// </summary>
        void AddOrReplaceConnectionIndex(string ipAddress, NetworkComponentType componentType, int? connectionIndex)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.ConnectionIndex = connectionIndex;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { ConnectionIndex = connectionIndex });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Returns the last stored index, or null when the pair has no entry or no index yet.
        /// </summary>
        int? GetConnectionIndex(string ipAddress, NetworkComponentType componentType)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    return information.ConnectionIndex;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the pair has no entry or when RemoveKey has cleared its key.
        /// </summary>
        int? FindKey(string ipAddress, NetworkComponentType componentType)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out AuthenticatingClientInformation information))
                {
                    return information.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears only the key and keeps the password and flags; ClientsUpdated is announced only
        /// when an entry existed, and a missing entry is not created.
        /// </summary>
        void RemoveKey(string ipAddress, NetworkComponentType componentType)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.Key = null;
                    RaiseClientsUpdated();
                }
            }
        }

        /// <summary>
        /// Public entry point for a password obtained elsewhere; it is not checked here, only on
        /// the next AuthenticateWithComponent call.
        /// </summary>
        public void AddOrReplacePassword(string ipAddress, NetworkComponentType componentType, string password)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.UserEnteredPassword = password;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { UserEnteredPassword = password });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Returns null when none is stored, which AuthenticateWithComponent treats as having no
        /// password to try.
        /// </summary>
        string FindPassword(string ipAddress, NetworkComponentType componentType)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    return information.UserEnteredPassword;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike most of the helpers, this raises no ClientsUpdated; CloseConnection later reads
        /// the version to decide whether to send Unsubscribe.
        /// </summary>
        void AddOrReplaceVersion(string ipAddress, NetworkComponentType componentType, int version)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.Version = version;
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { Version = version });
            }
        }

        /// <summary>
        /// Fills four bytes from the cryptographic generator and reads them as an int in the
        /// machine's byte order.
        /// </summary>
        int GetNewSessionId()
        {
            var bytes = new byte[sizeof(int)];
            s_random.GetBytes(bytes);
            // Masking clears the sign bit, giving 0 to int.MaxValue; for example, bytes that read
            // as -5 (0xFFFFFFFB) become 0x7FFFFFFB, which is 2147483643.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        /// <summary>
        /// Creates the entry if needed and returns the same id on every later call for the pair
        /// until CloseConnection removes the entry.
        /// </summary>
        int GetOrCreateSessionId(string ipAddress, NetworkComponentType componentType)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    // Zero means unset, so if the generator ever yields 0, the next call replaces
                    // it with a fresh id.
                    if (information.SessionId == 0)
                    {
                        information.SessionId = GetNewSessionId();
                    }
                    return information.SessionId;
                }
                information = new AuthenticatingClientInformation(ipAddress, componentType) { SessionId = GetNewSessionId() };
                m_clientInformation.Add(ipAddress + componentType.ToString(), information);
                return information.SessionId;
            }
        }

        /// <summary>
        /// Records whether the peer accepts remote connections from us and announces the change.
        /// </summary>
        void AddOrReplaceAllowed(string ipAddress, NetworkComponentType componentType, bool allowed)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.AllowedToConnect = allowed;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { AllowedToConnect = allowed });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Records the result of the last password check without raising ClientsUpdated.
        /// </summary>
        void AddOrReplacePasswordValid(string ipAddress, NetworkComponentType componentType, bool passwordValid)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.GotValidPassword = passwordValid;
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { GotValidPassword = passwordValid });
            }
        }

        /// <summary>
        /// Records whether the peer demands a password from us and announces the change.
        /// </summary>
        void AddOrReplacePasswordRequired(string ipAddress, NetworkComponentType componentType, bool passwordRequired)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.PasswordRequired = passwordRequired;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { PasswordRequired = passwordRequired });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Records the version 8 known-about answer, or true for older peers, and announces the
        /// change.
        /// </summary>
        void AddOrReplaceOtherEndKnowsAboutUs(string ipAddress, NetworkComponentType componentType, bool knowsAboutUs)
        {
            lock (m_clientInformation)
            {
                if (m_clientInformation.TryGetValue(ipAddress + componentType.ToString(), out var information))
                {
                    information.OtherEndKnowsAboutUs = knowsAboutUs;
                    RaiseClientsUpdated();
                    return;
                }
                m_clientInformation.Add(ipAddress + componentType.ToString(), new AuthenticatingClientInformation(ipAddress, componentType) { OtherEndKnowsAboutUs = knowsAboutUs });
                RaiseClientsUpdated();
            }
        }

        /// <summary>
        /// Called while AuthenticateWithComponent holds the connection's ClientLock, so handlers
        /// run inside that lock; with no subscriber the need is only traced.
        /// </summary>
        void RaisePasswordNeeded(string ipAddress, NetworkComponentType componentType)
        {
            var raise = PasswordNeeded;
            if (raise != null)
                raise(this, new PasswordNeededEventArgs(ipAddress, componentType));
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, "RaisePasswordNeeded: No way to get a password for machine {0} component {1}", ipAddress, componentType);
        }

        /// <summary>
        /// Only the text is compared, so the same words at a different severity are also
        /// suppressed; m_lastMessge is updated even when no handler is attached.
        /// </summary>
        void TryRaiseAuthenticationMessageChanged(MsgEventArgs message)
        {
            if (m_lastMessge == null || message.Message != m_lastMessge.Message)
            {
                m_lastMessge = message;
                var raise = AuthenticationMessageChanged;
                if (raise != null)
                    raise(this, message);
            }
        }

        /// <summary>
        /// Reuses a cached client when it reports ConnectedOk; otherwise it closes and drops that
        /// client and builds a fresh one from the endpoint registered in the network database.
        /// Returns null when no endpoint is found or the new connection is not ConnectedOk, and a
        /// failed new client is not stored.
        /// </summary>
        DuplexManagedClient<IAuthenticationService, IAuthenticationServiceCallback> GetClientForComponent(string ipAddress, NetworkComponentType componentType)
        {
            // ClientsUpdated is deferred until the m_clients lock has been released.
            var raiseClientsUpdated = false;
            lock (m_clients)
            {
                // We have a client for this machine/component type.
                if (m_clients.TryGetValue(ipAddress + componentType.ToString(), out var client))
                {
                    // Its connected OK? return it.
                    if (client.ConnectedOk == true)
                        return client;
                    // Otherwise close down the client and kill it, we'll recreate below.
                    try
                    {
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "GetClientForComponent: Exception closing old client {0}", ex);
                    }
                    m_clients.Remove(ipAddress + componentType.ToString());
                    raiseClientsUpdated = true;
                }
                // Looks up a net.tcp endpoint published for the authentication service contract by
                // this component type at that IP address.
                var uri = NetworkDatabase.Instance.FindEndpoint(typeof(IAuthenticationService).ToString(), Uri.UriSchemeNetTcp, componentType, ipAddress);
                if (uri != null)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Found authenication service on {0}", uri.AbsoluteUri);
                    // Each connection gets its own callback object, and ConnectedOk is checked
                    // right after construction to decide whether to keep it.
                    client = new DuplexManagedClient<IAuthenticationService, IAuthenticationServiceCallback>(new AuthenticationServiceCallback(), uri);
                    if (client.ConnectedOk)
                    {
                        // The fault handler is attached only to stored clients, so a later fault
                        // or close of this connection removes it from m_clients.
                        client.HasFaultedOrClosed += new EventHandler(OnClientFaultedOrClosed);
                        m_clients.Add(ipAddress + componentType.ToString(), client);
                        return client;
                    }
                    else
                        return null;
                }
            }
            if (raiseClientsUpdated)
                RaiseClientsUpdated();
            return null;
        }

        /// <summary>
        /// Removes every stored entry whose value is the sender, then raises PleaseDisconnect on a
        /// pool thread for each removed key that has an information entry. Information entries are
        /// kept, so a cached key and session id are still there for the next reconnect.
        /// </summary>
        void OnClientFaultedOrClosed(object sender, EventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "OnClientFaultedOrClosed: Client has faulted or closed.");
            var keys = new List<string>();  // Keys for all the clients that have broken.
            lock (m_clients)
            {
                // ToList copies the matches first, so removing them does not modify the dictionary
                // being enumerated.
                foreach (var client in m_clients.Where(client => client.Value == sender).ToList())
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "OnClientFaultedOrClosed: Remove client with key {0}", client.Key);
                    m_clients.Remove(client.Key);
                    keys.Add(client.Key);
                }
            }

            // The two locks are taken one after the other and never nested.
            lock (m_clientInformation)
            {
                foreach (string key in keys)
                {
                    if (m_clientInformation.TryGetValue(key, out var clientInformation))
                    {
                        // clientInformation is declared fresh in each iteration, so each task
                        // raises for its own address.
                        Task.Run(() =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName("OnClientFaultedOrClosed");
                                RaisePleaseDisconnect(clientInformation.IpAddress);
                            }
                            catch (Exception ex)
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "OnClientFaultedOrClosed: Exception: {0}", ex);
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();
                            }
                        });
                    }
                }
            }
            // Announces the change even when no entry matched the sender.
            RaiseClientsUpdated();
        }

        /// <summary>
        /// Returns true only when a usable key exists for the pair: either a cached key the peer
        /// confirms or a new key it issues. Failures return false, and exceptions are traced rather
        /// than thrown. connectionIndex starts as the cached index and is refreshed only when a
        /// version 6 or later peer issues a new key. A missing password gives false after
        /// PasswordNeeded is raised or the diag password is stored, and a later call completes the
        /// step.
        /// </summary>
        public bool AuthenticateWithComponent(string ipAddress, NetworkComponentType componentType, out int? connectionIndex)
        {
            var returnValue = false;
            connectionIndex = GetConnectionIndex(ipAddress, componentType);
            try
            {
                var client = GetClientForComponent(ipAddress, componentType);
                if (client != null)
                {
                    if (client.ConnectedOk == true)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "AuthenticateWithComponent: Connected OK");
                        try
                        {
                            var ourIpAddress = HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress();
                            var ourComponentType = NetworkDatabase.Instance.ComponentType.ToString();
                            lock (client.ClientLock)    // Beacuse this code takes a while, we can't allow the client to be pulled under our feet in multiple threads.
                            {
                                // Peers that throw on the version query are treated as too old and
                                // leave no version recorded.
                                int version = 0;
                                try
                                {
                                    version = client.Client.AuthenticationVersion();
                                    s_trace.TraceEvent(TraceEventType.Information, 0, "AuthenticateWithComponent: Got version {0}", version);
                                }
                                catch (Exception e)
                                {
                                    // We've got an older component. I don't think we need to issue an error popup for this -
                                    // probably going to get a lot of them, and all they are, is older versions.
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "AuthenticateWithComponent: Exception getting version: {0}", e);
                                    return false;   // Don't raise error message.
                                }
                                // Recorded before the age check, so peers rejected as too old
                                // still have their version in the table.
                                AddOrReplaceVersion(ipAddress, componentType, version);

                                // Version gates used below: 5 is the minimum to authenticate, 6
                                // adds connection indices, 7 adds session ids and Unsubscribe, and
                                // 8 adds the known-about check.
                                if (version < 5)
                                {
                                    s_trace.TraceEvent(TraceEventType.Warning, 0, "AuthenticateWithComponent: Can't authenticate with {0} {1} as it is too old - version {2}", componentType, ipAddress, version);
                                    return false;   // Return false or we're going to indicate everything is run - but we don't have a key.
                                }

                                // Subscribe to the client.
                                if (version >= 7)
                                {
                                    // The same session id is reused across calls for this pair
                                    // until its information entry is removed.
                                    var sessionId = GetOrCreateSessionId(ipAddress, componentType);
                                    client.Client.SubscribeWithSessionId(ourIpAddress, ourComponentType, sessionId);
                                }
                                else
                                    client.Client.Subscribe(ourIpAddress, ourComponentType);

                                // Find out if remote connections are allowed. If they aren't, return false but don't bring up UI.
                                var allowed = client.Client.AreRemoteConnectionsAllowed(ourIpAddress, ourComponentType);
                                // Stored and announced before the result is acted on, so the table
                                // also shows a refusal.
                                AddOrReplaceAllowed(ipAddress, componentType, allowed);
                                if (allowed == false)
                                {
                                    TryRaiseAuthenticationMessageChanged(new ErrorMsgEventArgs("Remote connections are not allowed.", MsgAssignerArgs.StatusMessageDuration.Long));
                                    return false;
                                }

                                // A cached key from an earlier success is tried first; if the peer
                                // rejects it, the key is cleared, while an exception during the
                                // check leaves it cached and moves on to asking for a new one.
                                int? key = FindKey(ipAddress, componentType);
                                if (key != null)
                                {
                                    try
                                    {
                                        var isValid = client.Client.CheckKeyValidity(ourIpAddress, ourComponentType, key.Value);
                                        if (isValid)
                                            returnValue = true;         // We have a valid key - so return we managed to authenticate.
                                        else
                                            RemoveKey(ipAddress, componentType);    // We can't use this key, so remove it.
                                    }
                                    catch (Exception e)
                                    {
                                        s_trace.TraceEvent(TraceEventType.Error, 0, "AuthenticateWithComponent: Exception checking key validity: {0}", e);
                                    }
                                }
                                if (returnValue == false)       // Didn't manage to use an existing key.
                                {
                                    // Defaults to true for peers older than version 8; when the
                                    // answer is false, no key is requested and the call returns
                                    // false.
                                    var otherEndKnowsAboutUs = true;
                                    if (version >= 8)
                                    {
                                        otherEndKnowsAboutUs = client.Client.CheckWeAreKnownAbout(ourIpAddress, ourComponentType);
                                    }
                                    AddOrReplaceOtherEndKnowsAboutUs(ipAddress, componentType, otherEndKnowsAboutUs);
                                    if (otherEndKnowsAboutUs == true)
                                    {
                                        // Passes our component type name directly rather than
                                        // ourComponentType; both give the same string.
                                        var passwordRequired = client.Client.IsPasswordRequired(ourIpAddress, NetworkDatabase.Instance.ComponentType.ToString());
                                        AddOrReplacePasswordRequired(ipAddress, componentType, passwordRequired);
                                        if (passwordRequired == true)
                                        {
                                            var validPassword = false;
                                            // A null stored password skips the check, leaving
                                            // validPassword false and leading to the prompt
                                            // branch.
                                            var userEnteredPassword = FindPassword(ipAddress, componentType);
                                            if (userEnteredPassword != null)
                                            {
                                                validPassword = client.Client.CheckPasswordValidity(ourIpAddress, ourComponentType, userEnteredPassword);
                                                AddOrReplacePasswordValid(ipAddress, componentType, validPassword);
                                            }
                                            if (validPassword)  // If we have a valid password, we know we're going to get a unique key back.
                                            {
                                                // A null key from the peer leaves returnValue false
                                                // and raises no message, even though the password
                                                // was valid.
                                                var passwordKey = client.Client.GetKeyForIpAddressWithPassword(ourIpAddress, ourComponentType, userEnteredPassword);
                                                if (passwordKey != null)
                                                {
                                                    returnValue = true;
                                                    AddOrReplaceKey(ipAddress, componentType, passwordKey.Value);
                                                    // Older peers leave connectionIndex at the cached
                                                    // value it was given on entry.
                                                    if (version >= 6)
                                                    {
                                                        // After we've authenticated, we should get our component index.
                                                        connectionIndex = client.Client.GetConnectionIndex(ourIpAddress, ourComponentType);
                                                        AddOrReplaceConnectionIndex(ipAddress, componentType, connectionIndex);
                                                    }
                                                }
                                            }
                                            else // If we don't have a valid password, we need to raise an event to get a password from the UI.
                                            {
                                                TryRaiseAuthenticationMessageChanged(new StatusMsgEventArgs("A password is required to connect.", MsgAssignerArgs.StatusMessageDuration.Long));
                                                // A set diag password is stored and checked on the
                                                // next call; if it is wrong, it is stored again
                                                // after each failed check, so no prompt appears
                                                // until it is cleared.
                                                if (m_diagPassword == null)
                                                    RaisePasswordNeeded(ipAddress, componentType);
                                                else
                                                    AddOrReplacePassword(ipAddress, componentType, m_diagPassword);
                                            }
                                        }
                                        else // Don't require a password - so try to get a key.
                                        {
                                            // We are allowed in. Try to get a key.
                                            var theKey = client.Client.GetKeyForIpAddress(ourIpAddress, NetworkDatabase.Instance.ComponentType.ToString());
                                            // With no password needed, any non-null key is
                                            // accepted and stored, and version 6 or later peers
                                            // are then asked for the connection index, as in the
                                            // password branch.
                                            if (theKey != null)
                                            {
                                                returnValue = true;
                                                AddOrReplaceKey(ipAddress, componentType, theKey.Value);
                                                if (version >= 6)
                                                {
                                                    // After we've authenticated, we should get our component index.
                                                    connectionIndex = client.Client.GetConnectionIndex(ourIpAddress, ourComponentType);
                                                    AddOrReplaceConnectionIndex(ipAddress, componentType, connectionIndex);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Catches failures of any remote call after connecting; returnValue
                            // keeps its value, so an exception after a key was stored still
                            // returns true.
                            s_trace.TraceEvent(TraceEventType.Error, 0, "AuthenticateWithComponent: Failed with exception {0}", e);
                        }
                    }
                    else
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "Could not connect client {0} {1}", componentType, ipAddress);
                }
                else
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Could not create client {0} {1}", componentType, ipAddress);
            }
            catch (Exception e)
            {
                // Covers failures while getting or creating the client itself.
                s_trace.TraceEvent(TraceEventType.Error, 0, "AuthenticateWithComponent: Failed with exception: {0}", e);
            }
            return returnValue;
        }

        /// <summary>
        /// Adds an AuthClient level with five commands beneath the shared Network level, which the
        /// interpreter finds or adds by name.
        /// </summary>
        public void AddTerminalCommands()
        {
            var networkLevel = Interp.Instance.FindOrAddLevel("Network", "Network commands.");
            var authClientLevel = new CmdLevel("AuthClient", "Authentication Client - authenticate with antother machine/component.");
            authClientLevel.AddCmd(new Cmd("Authenticate", "Authenticate with a component on another machine.",
                AuthenticateCmd, new MandatoryArgument("ipAddress", "IP Address to authenticate with.")));
            authClientLevel.AddCmd(new Cmd("Information", "Show information on all clients",
                InformationCmd));
            authClientLevel.AddCmd(new Cmd("Clients", "Show information on all clients",
                ClientsCmd));
            authClientLevel.AddCmd(new Cmd("Password", "Show/Enter a password to use when connecting instead of prompting for a password.",
                DiagPasswordCmd,
                new OptionalArgument("password", "Password to use when connecting")));
            authClientLevel.AddCmd(new Cmd("ClearPassword", "Clears the password and return to prompting for a password.",
                ClearDiagPasswordCmd));
            networkLevel.AddCmd(authClientLevel);
        }

        /// <summary>
        /// Holds m_clientInformation while ClientStatusString briefly takes m_clients, which is why
        /// other methods avoid nesting them the other way round.
        /// </summary>
        void InformationCmd()
        {
            Console.WriteLine("Client information:");
            Console.WriteLine();
            lock (m_clientInformation)
            {
                foreach (var key in m_clientInformation)
                {
                    Console.WriteLine("  Client information key [{0}] ", key.Key);
                    Console.WriteLine("  Current client status: {0}", ClientStatusString(key.Key));
                    key.Value.Show("    ");
                    Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// Reads the connection under the lock but queries ConnectedOk outside it; a key with no
        /// stored connection, such as after a fault, reports No Client.
        /// </summary>
        string ClientStatusString(string key)
        {
            DuplexManagedClient<IAuthenticationService, IAuthenticationServiceCallback> client;
            lock (m_clients)
            {
                m_clients.TryGetValue(key, out client);
            }
            if (client != null)
            {
                if (client.ConnectedOk == false)
                    return "Client not connected.";
                else
                    return "Client connected OK";
            }
               
            return "No Client.";
        }

        /// <summary>
        /// Prints each stored connection while holding m_clients, so any authentication that needs
        /// that lock waits until printing ends.
        /// </summary>
        void ClientsCmd()
        {
            Console.WriteLine("Clients:");
            Console.WriteLine();
            lock (m_clients)
            {
                foreach (var client in m_clients)
                {
                    Console.WriteLine("  {0}'s client:", client.Key);
                    client.Value.Show("    ");
                    Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// Prints the result and the connection index, which comes out blank when null.
        /// </summary>
        void AuthenticateCmd(UserArgumentValues args)
        {
            // Always targets the LiveAudioServer component at the given IP address.
            args.GetValueForArgument("ipAddress", out string ipAddress);
            var res = AuthenticateWithComponent(ipAddress, NetworkComponentType.LiveAudioServer, out var connectionIndex);
            Console.WriteLine("Authenticate returned {0} with connection index {1}", res, connectionIndex);
        }

        /// <summary>
        /// Without an argument this only reports the current setting; with one, it replaces the
        /// setting first.
        /// </summary>
        void DiagPasswordCmd(UserArgumentValues args)
        {
            if (args.ArgumentIsPresent("password"))
                args.GetValueForArgument("password", out m_diagPassword);
            if (m_diagPassword == null)
            {
                Console.WriteLine("No diag password set. Will prompt for a password.");
            }
            else
            {
                Console.WriteLine("Diag password set to \"{0}\". This will be used rather than prompting for a password.", m_diagPassword);
            }
        }

        /// <summary>
        /// Affects only future prompts; a diag password already stored for a peer stays in its
        /// information entry and is still tried.
        /// </summary>
        void ClearDiagPasswordCmd()
        {
            m_diagPassword = null;
            Console.WriteLine("Diag password cleared. Will prompt for password.");
        }
    }
}
