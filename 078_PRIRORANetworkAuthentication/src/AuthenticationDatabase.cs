/*
 * Tracks every remote subscriber that asks this process for an authentication key, stores each
 * one's state in a locked dictionary keyed by IP address followed by component type text, and
 * hands out random keys once a connection is accepted. A caller first asks whether a password is
 * needed, then requests a key with or without a password; acceptance comes from auto-connect
 * component types, machines in our network group, explicit AllowConnection calls or the console
 * ACcept command. Every change to the dictionary raises AuthenticationDatabaseUpdated on a
 * thread-pool task, so handlers never run under the dictionary lock. Stored callback channels are
 * polled every ten seconds to flag connection problems, and their removal clears or flags the
 * matching entry. The password is persisted to a binary config file, reloaded before each password
 * check and changed from the terminal.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAuthentication {
    public class AuthenticationDatabase {
        /// <summary>
        /// Built on first access of Instance through the parameterless constructor; Lazy's default
        /// mode allows only one construction across threads.
        /// </summary>
        private static readonly Lazy<AuthenticationDatabase> s_lazy = new Lazy<AuthenticationDatabase>();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(AuthenticationDatabase), SourceLevels.Warning);

        //Holds the password to the system - needed to authenticate new connections.
        private const string DefaultPassword = "<DEFAULT_PASSWORD>";

        /// <summary>
        /// One-shot timer: it has no period and CheckSubscriberStatus re-arms it in its finally
        /// block, so checks never overlap and each starts ten seconds after the previous one ends.
        /// </summary>
        private readonly Timer m_checkSubscriberStatusTimer;
        private readonly TimeSpan m_checkSubscriberStatusDelay = TimeSpan.FromSeconds(10);

        //Holds subscriber key and password
        private readonly Dictionary<string, AuthenticatingSubscriberInformation> m_subscriberInformation = new Dictionary<string, AuthenticatingSubscriberInformation>();   //Key: Ip address and network type,

        /// <summary>
        /// Read and written only under a lock on the set itself, which is separate from the
        /// dictionary lock.
        /// </summary>
        private readonly HashSet<NetworkComponentType> m_autoConnectComponents = new HashSet<NetworkComponentType>();       //Applications with these network component types can connect without needing a password.

        /// <summary>
        /// Starts at the default and is replaced by LoadPassword when the config file holds a
        /// non-empty password.
        /// </summary>
        private string m_password = DefaultPassword;

        /// <summary>
        /// Keyed with the same IP-plus-component-type strings as the subscriber dictionary, so a
        /// removed or polled channel maps back to its subscriber entry.
        /// </summary>
        private readonly OperationContextManager<string, IAuthenticationServiceCallback> m_contextManager = new OperationContextManager<string, IAuthenticationServiceCallback>();
        /// <summary>
        /// Changed only by SetRemoteConnectionsAllowed and the ALlow command, and written without a
        /// lock.
        /// </summary>
        private bool m_remoteConnectionsAllowed = true;

        /// <summary>
        /// The removal handler is attached before anything can store a context. The timer is
        /// created last and first fires ten seconds later, so the readonly field is already
        /// assigned when CheckSubscriberStatus re-arms it.
        /// </summary>
        public AuthenticationDatabase() {
            m_contextManager.OperationContextRemoved += ContextManagerOnOperationContextRemoved;
            LoadPassword();
            AddTerminalCommands();
            m_checkSubscriberStatusTimer = new Timer(CheckSubscriberStatus, null, m_checkSubscriberStatusDelay, Timeout.InfiniteTimeSpan);
        }

        public event EventHandler? AuthenticationDatabaseUpdated;

        //Allows this component type to connect automatically.
        public void SetAutoConnectForComponentType(NetworkComponentType componentType) {
            // Adding a type that is already present has no effect.
            lock (m_autoConnectComponents) {
                m_autoConnectComponents.Add(componentType);
            }
        }

        //Return true if this component type can auto connect.
        private bool ComponentTypeCanAutoConnect(NetworkComponentType networkComponentType) {
            lock (m_autoConnectComponents) {
                return m_autoConnectComponents.Contains(networkComponentType);
            }
        }

        //Store any bad (unreachable) IP address we've found for this component type on the indicated machine.
        public void SetBadIpAddress(string ipAddress, NetworkComponentType networkComponentType, string badIpAddress) {
            // Creates an entry when none exists, so a bad address can be recorded before the
            // subscriber has subscribed.
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out AuthenticatingSubscriberInformation? authenticatingSubscriberInformation)) {
                    authenticatingSubscriberInformation.BadIpAddress = badIpAddress;
                    RaiseAuthenticationDatabaseUpdated();
                    return;
                }
                m_subscriberInformation.Add(ipAddress + networkComponentType, new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { BadIpAddress = badIpAddress });
                RaiseAuthenticationDatabaseUpdated();
            }
        }

        /// <summary>
        /// A repeat Subscribe with the same session id leaves the entry alone. A new session id
        /// means the remote side restarted, so its acceptance, connection index, password attempt
        /// and key are cleared and it must authenticate again. The update event is raised in every
        /// case.
        /// </summary>
        public void Subscribe(string ipAddress, NetworkComponentType networkComponentType, int sessionId) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    if (subscriberInformation.SessionId != sessionId) {
                        subscriberInformation.ConnectionAccepted = false;
                        subscriberInformation.ConnectionIndex = null;
                        subscriberInformation.PasswordAttempt = null;
                        subscriberInformation.Key = null;
                        subscriberInformation.SessionId = sessionId;
                    }
                    RaiseAuthenticationDatabaseUpdated();
                    return;
                }
                m_subscriberInformation.Add(ipAddress + networkComponentType, new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { SessionId = sessionId });
                RaiseAuthenticationDatabaseUpdated();
            }
        }

        /// <summary>
        /// Does nothing for an unknown key, so status results for a channel whose entry has gone
        /// are dropped.
        /// </summary>
        private void SetConnectionProblem(string key, bool connectionProblem) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(key, out AuthenticatingSubscriberInformation? authenticatingSubscriberInformation)) {
                    authenticatingSubscriberInformation.ConnectionProblem = connectionProblem;
                    RaiseAuthenticationDatabaseUpdated();
                }
            }
        }

        public bool RemoteConnectionsAllowed() => m_remoteConnectionsAllowed;

        public void SetRemoteConnectionsAllowed(bool state) {
            m_remoteConnectionsAllowed = state;
        }


        public static AuthenticationDatabase? Instance => s_lazy.Value;

        /// <summary>
        /// Handlers run on a pool thread, so callers holding the dictionary lock do not block on
        /// them. Successive raises may run concurrently and in any order. An exception is logged
        /// and rethrown only when the process is set to terminate on unhandled exceptions.
        /// </summary>
        protected virtual void RaiseAuthenticationDatabaseUpdated() {
            Task.Run(() => {
                try {
                    ThreadManager.AddAndSetDebugName(nameof(RaiseAuthenticationDatabaseUpdated));
                    AuthenticationDatabaseUpdated?.Invoke(this, EventArgs.Empty);
                } catch (Exception e) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(RaiseAuthenticationDatabaseUpdated)}: Got exception {{0}}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                } finally {
                    ThreadManager.ClearDebugName();
                }
            });
        }


        /// <summary>
        /// Returns clones taken under the lock, so callers can enumerate and read them while the
        /// live entries keep changing.
        /// </summary>
        public IEnumerable<AuthenticatingSubscriberInformation> GetAuthenticatingClients() {
            List<AuthenticatingSubscriberInformation> authenticatingClients = new List<AuthenticatingSubscriberInformation>();
            lock (m_subscriberInformation) {
                authenticatingClients.AddRange(m_subscriberInformation.Select(authenticatingClientInformation => (AuthenticatingSubscriberInformation)authenticatingClientInformation.Value.Clone()));
            }
            return authenticatingClients;
        }

        /// <summary>
        /// Four bytes from the cryptographic generator are reinterpreted as an int, so a key can be
        /// any 32-bit value, negative or zero included.
        /// </summary>
        private int GetNewKey() {
            var bytes = new byte[sizeof(int)];
            using (var rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Reports false with key 0 when there is no entry or the entry has no key yet. The lock is
        /// re-entrant, so callers already holding it can call this.
        /// </summary>
        private bool FindKey(string ipAddress, NetworkComponentType networkComponentType, out int key) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    if (subscriberInformation.Key != null) {
                        key = subscriberInformation.Key.Value;
                        return true;
                    }
                }
            }

            key = 0;
            return false;
        }

        /// <summary>
        /// Replaces any existing key, and creates the entry if the subscriber has not been seen
        /// yet.
        /// </summary>
        private void AddKey(string ipAddress, NetworkComponentType networkComponentType, int key) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out AuthenticatingSubscriberInformation? authenticatingSubscriberInformation)) {
                    authenticatingSubscriberInformation.Key = key;
                    RaiseAuthenticationDatabaseUpdated();
                    return;
                }
                m_subscriberInformation.Add(ipAddress + networkComponentType, new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { Key = key });
                RaiseAuthenticationDatabaseUpdated();
            }
        }

        /// <summary>
        /// The password is reloaded from file before every check, so a change saved by another
        /// process takes effect without a restart. A load failure is logged and the password
        /// already in memory is used. The attempt is recorded on the entry for display, and the
        /// comparison is an exact, case-sensitive string match.
        /// </summary>
        private bool CheckPassword(string ipAddress, NetworkComponentType networkComponentType, string passwordAttempt) {
            try {
                LoadPassword();
            } catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"A problem occurred while reading the system password. {e}");
            }
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    subscriberInformation.PasswordAttempt = passwordAttempt;
                } else {
                    m_subscriberInformation.Add(ipAddress + networkComponentType, new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { PasswordAttempt = passwordAttempt });
                }
            }
            RaiseAuthenticationDatabaseUpdated();
            return passwordAttempt == m_password;
        }

        /// <summary>
        /// Setting writes the new value to the config file straight away. An empty value works in
        /// this process, but LoadPassword skips empty saved passwords, so a new instance starts
        /// from the default.
        /// </summary>
        public string Password {
            set {
                m_password = value;
                SavePassword();
            }
            get => m_password;
        }

        /// <summary>
        /// Serialized whole into the password file; Version is always written as CurrentVersion.
        /// </summary>
        [Serializable]
        private class AuthenticationConfiguration : FileSerializableObject<AuthenticationConfiguration> {
            public const int CurrentVersion = 1;
            public int Version { get; private set; }
            public string? SavedPassword { get; private set; }
            public AuthenticationConfiguration(string password) {
                Version = CurrentVersion;
                SavedPassword = password;
            }
        }

        /// <summary>
        /// Limits deserialization of the password file to this one type. Any other type name
        /// throws, and LoadPassword catches and logs that.
        /// </summary>
        private sealed class AuthenticationConfigurationBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName == typeof(AuthenticationConfiguration).FullName) {
                    return typeof(AuthenticationConfiguration);
                }
                throw new SerializationException($"Unexpected type {typeName} in password file.");
            }
        }

        /// <summary>
        /// Fails when no key has been issued yet, even if the caller guesses 0, because FindKey
        /// reports false in that case.
        /// </summary>
        public bool CheckKeyValidity(string ipAddress, NetworkComponentType networkComponentType, int key) {
            return FindKey(ipAddress, networkComponentType, out int actualKey) && key == actualKey;
        }

        /// <summary>
        /// Unknown subscribers count as not accepted.
        /// </summary>
        private bool ConnectionAccepted(string ipAddress, NetworkComponentType networkComponentType) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    return subscriberInformation.ConnectionAccepted;
                }
            }
            return false;
        }

        /// <summary>
        /// Issues a fresh key on every call for an accepted subscriber and overwrites any stored
        /// key. The public callers check FindKey first, so they only reach this when no key exists.
        /// </summary>
        private int? GetKeyIfConnectionAccepted(string ipAddress, NetworkComponentType networkComponentType) {
            if (ConnectionAccepted(ipAddress, networkComponentType)) {
                int key = GetNewKey();
                AddKey(ipAddress, networkComponentType, key);
                return key;
            }
            return null;
        }


        /// <summary>
        /// An existing key is returned first. Otherwise, when IsPasswordNeeded says no password is
        /// required, auto-connect types and same-group machines are accepted here and given a key.
        /// When the password is empty and neither rule applies, a key is issued only if the
        /// connection was already accepted elsewhere. IsPasswordNeeded also records its reason on
        /// the entry.
        /// </summary>
        public int? GetKeyForIpAddress(string ipAddress, NetworkComponentType networkComponentType) {
            lock (m_subscriberInformation) {
                if (FindKey(ipAddress, networkComponentType, out int key)) {
                    return key;
                }
                if (!IsPasswordNeeded(ipAddress, networkComponentType)) {
                    if (ComponentTypeCanAutoConnect(networkComponentType)) {
                        // AllowConnection is called without an index, so this resets any
                        // connection index the entry held to null.
                        AllowConnection(ipAddress, networkComponentType);
                    }
                    if (NetworkDatabase.Instance.MachineInSameNetworkGroupAsUs(ipAddress)) {
                        AllowConnection(ipAddress, networkComponentType);
                    }

                    return GetKeyIfConnectionAccepted(ipAddress, networkComponentType);
                }
            }

            return null;
        }

        /// <summary>
        /// Null when the subscriber is unknown or holds no slot.
        /// </summary>
        public int? GetConnectionIndex(string ipAddress, NetworkComponentType networkComponentType) {
            int? result = null;
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    if (subscriberInformation.ConnectionIndex != null) {
                        result = subscriberInformation.ConnectionIndex.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the entry, key and acceptance; only the slot is freed. The update event is raised
        /// even when no entry matched.
        /// </summary>
        public void ReleaseConnectionIndex(string ipAddress, NetworkComponentType networkComponentType) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    subscriberInformation.ConnectionIndex = null;
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"Slot released for IP address {ipAddress} component {networkComponentType}");
                }

            }

            RaiseAuthenticationDatabaseUpdated();
        }

        /// <summary>
        /// If removing the context raises OperationContextRemoved, the handler finds the entry
        /// already gone and only raises another update.
        /// </summary>
        public void Unsubscribe(string ipAddress, NetworkComponentType networkComponentType) {
            lock (m_subscriberInformation) {
                m_subscriberInformation.Remove(ipAddress + networkComponentType);
            }
            m_contextManager.RemoveOperationContext(ipAddress + networkComponentType);
            RaiseAuthenticationDatabaseUpdated();
        }

        //Return if this component know about the latter. 
        public bool AreWeKnownAbout(string ipAddress, NetworkComponentType networkComponentType) {
            // A machine counts as known when the network database returns a group for its address.
            bool weKnowAboutThem = NetworkDatabase.Instance.GetNetworkGroup(ipAddress) != null;
            // A warning is logged when a recorded answer flips, or on the first query when the
            // answer is no. For example, first query unknown gives a warning, a repeat of the same
            // answer gives none, and a later known answer gives another warning.
            bool changed = false;
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    if (subscriberInformation.WeKnowAboutThem != null && weKnowAboutThem != subscriberInformation.WeKnowAboutThem) {
                        changed = true;
                    }
                    subscriberInformation.WeKnowAboutThem = weKnowAboutThem;
                } else {
                    subscriberInformation = new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { WeKnowAboutThem = weKnowAboutThem };
                    m_subscriberInformation.Add(ipAddress + networkComponentType, subscriberInformation);
                    if (!weKnowAboutThem) {
                        changed = true;
                    }
                }
                RaiseAuthenticationDatabaseUpdated();
            }
            if (changed) {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"Machine {ipAddress} component {networkComponentType}" + $" asks if we know about them and we {(weKnowAboutThem ? "Do" : "Don't")}");
            }

            return weKnowAboutThem;
        }

        /// <summary>
        /// A subscriber that already holds a key gets it back without the password being checked. A
        /// correct password alone is not enough: a key comes back only if the connection was also
        /// accepted, by AllowConnection or the ACcept command.
        /// </summary>
        public int? GetKeyForIpAddressWithPassword(string ipAddress, NetworkComponentType networkComponentType, string password) {
            lock (m_subscriberInformation) {
                if (FindKey(ipAddress, networkComponentType, out int keyss)) {
                    return keyss;
                }

                if (CheckPassword(ipAddress, networkComponentType, password)) {
                    return GetKeyIfConnectionAccepted(ipAddress, networkComponentType);
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the human-readable reason shown by the Subscribers command. The update event is
        /// raised only when the entry already existed.
        /// </summary>
        private void SetWeRequirePasswordFromClient(string ipAddress, NetworkComponentType componentType, string description) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + componentType, out AuthenticatingSubscriberInformation? subscriberInformation)) {
                    subscriberInformation.WeRequirePasswordFromClient = description;
                    RaiseAuthenticationDatabaseUpdated();
                } else {
                    subscriberInformation = new AuthenticatingSubscriberInformation(ipAddress, componentType) { WeRequirePasswordFromClient = description };
                    m_subscriberInformation.Add(ipAddress + componentType, subscriberInformation);
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order (empty password, auto-connect type, same network group) and
        /// the first that matches supplies the recorded reason. An empty password means no password
        /// is required for anyone. Because the reason is recorded, this call always creates an
        /// entry for the subscriber.
        /// </summary>
        public bool IsPasswordNeeded(string ipAddress, NetworkComponentType componentType) {
            if (string.IsNullOrEmpty(m_password)) {
                SetWeRequirePasswordFromClient(ipAddress, componentType, "No (because the password is an empty string).");
                return false;
            }

            if (ComponentTypeCanAutoConnect(componentType)) {
                SetWeRequirePasswordFromClient(ipAddress, componentType, "No (because this is an auto connect component type).");
                return false;
            }

            if (NetworkDatabase.Instance.MachineInSameNetworkGroupAsUs(ipAddress)) {
                SetWeRequirePasswordFromClient(ipAddress, componentType, "No (they are in the same network group as us).");
                return false;
            }


            SetWeRequirePasswordFromClient(ipAddress, componentType, "Yes");
            return true;
        }

        /// <summary>
        /// Has the same side effects as CheckPassword: the password is reloaded and the attempt
        /// recorded.
        /// </summary>
        public bool CheckPasswordValidity(string ipAddress, NetworkComponentType componentType, string password) {
            return CheckPassword(ipAddress, componentType, password);
        }

        /// <summary>
        /// Overwrites the connection index with the argument, so calling it without one clears a
        /// slot set earlier.
        /// </summary>
        public void AllowConnection(string ipAddress, NetworkComponentType networkComponentType, int? connectionIndex = null) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out AuthenticatingSubscriberInformation? authenticatingSubscriberInformation)) {
                    authenticatingSubscriberInformation.ConnectionAccepted = true;
                    authenticatingSubscriberInformation.ConnectionIndex = connectionIndex;
                    RaiseAuthenticationDatabaseUpdated();
                } else {
                    authenticatingSubscriberInformation = new AuthenticatingSubscriberInformation(ipAddress, networkComponentType) { ConnectionAccepted = true, ConnectionIndex = connectionIndex };
                    m_subscriberInformation.Add(ipAddress + networkComponentType, authenticatingSubscriberInformation);
                    RaiseAuthenticationDatabaseUpdated();
                }
            }
        }

        public void StartAuthenticationService() {
            // Hosts AuthenticationService over both named-pipe and TCP schemes.
            var splitManagedService = new SplitPerSessionManagedService(typeof(AuthenticationService), typeof(IAuthenticationService), new[] { Uri.UriSchemeNetPipe, Uri.UriSchemeNetTcp });
            splitManagedService.OpenService();
        }

        /// <summary>
        /// Entries with no connection index are dropped. Entries that still hold a slot are kept
        /// and marked as having a connection problem, so the slot is not lost while the channel is
        /// gone. The update event is raised whether or not an entry matched.
        /// </summary>
        private void ContextManagerOnOperationContextRemoved(object? sender, OperationContextManager<string, IAuthenticationServiceCallback>.OperationContextRemovedEventArgs operationContextRemovedEventArgs) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(operationContextRemovedEventArgs.Key, out AuthenticatingSubscriberInformation? subscriberInformation)) {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"RemoveClosedOrFaultedSubscribers processing machine IP {subscriberInformation.IpAddress}, remote index {subscriberInformation.ConnectionIndex?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "null"}");
                    if (subscriberInformation.ConnectionIndex == null) {
                        m_subscriberInformation.Remove(operationContextRemovedEventArgs.Key);
                    } else {
                        subscriberInformation.ConnectionProblem = true;
                    }
                }
            }
            RaiseAuthenticationDatabaseUpdated();
        }

        /// <summary>
        /// Takes the component type as text, so the caller must pass the same text the enum
        /// produces when concatenated elsewhere, or the stored context will not match its
        /// subscriber entry.
        /// </summary>
        public void StoreOperationContext(string ipAddress, string componentType) {
            m_contextManager.StoreCurrentOperationContext(ipAddress + componentType);
        }

        /// <summary>
        /// Clears the slot first, then asks the subscriber over its callback channel to disconnect.
        /// A successful callback keeps the entry, now without an index. When there is no stored
        /// context or the callback fails, the channel is aborted and the entry removed.
        /// </summary>
        public void RequestDisconnection(string ipAddress, string networkComponentType) {
            lock (m_subscriberInformation) {
                if (m_subscriberInformation.TryGetValue(ipAddress + networkComponentType, out var subscriberInformation)) {
                    subscriberInformation.ConnectionIndex = null;
                }
            }
            var operationContext = m_contextManager.GetOperationContext(ipAddress + networkComponentType);

            bool stillAlive = false;
            //Try and call back to the subscriber, they may not be there anymore, or our call fails because I've just restarted my auth app
            try {
                if (operationContext != null) {
                    try {
                        // Sends our main or loopback address and our component type, so the
                        // subscriber can tell which machine and component is asking it to
                        // disconnect.
                        operationContext.GetCallbackChannel<IAuthenticationServiceCallback>().PleaseDisconnect(Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress(), NetworkDatabase.Instance.ComponentType.ToString());
                        stillAlive = true;
                    } catch (Exception e) {
                        try {
                            s_trace.TraceEvent(TraceEventType.Warning, 0, $"{nameof(RequestDisconnection)}: Call back to {ipAddress} to disconnect failed because {e.Message}");
                            operationContext.Channel.Abort();
                        } catch (Exception e2) {
                            s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(RequestDisconnection)}: Failed to fault channel for {ipAddress} because {e2}");
                        }
                    }
                }
            } catch (Exception exception) {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"{nameof(RequestDisconnection)}: Callback to subscriber {ipAddress} failed with exception: {exception}");
            }

            if (!stillAlive) {
                lock (m_subscriberInformation) {
                    m_subscriberInformation.Remove(ipAddress + networkComponentType);
                }
                RaiseAuthenticationDatabaseUpdated();
            }
        }

        /// <summary>
        /// Polls each stored callback channel. Subscribers reporting callback version 1 or higher
        /// are asked for their status, and a successful reply clears the connection-problem flag.
        /// Any exception sets the flag. Older subscribers are skipped and keep their flag
        /// unchanged. The returned status is only logged at verbose level.
        /// </summary>
        private void CheckSubscriberStatus(object? state) {
            try {
                ThreadManager.AddAndSetDebugName($"AuthenticationDatabase.CheckClientStatus");
                var operationContexts = m_contextManager.GetOperationContexts();

                foreach (var ocv in operationContexts) {
                    try {
                        if (ocv.Value.GetCallbackChannel<IAuthenticationServiceCallback>().AuthenticationCallbackVersion() >= 1) {
                            var status = ocv.Value.GetCallbackChannel<IAuthenticationServiceCallback>().CheckStatus(Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress(), NetworkDatabase.Instance.ComponentType.ToString());
                            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"CheckSubscriberStatus: Got status \"{status}\" for machine {ocv.Key}");
                            }
                            SetConnectionProblem(ocv.Key, false);
                        }
                    } catch (Exception exception) {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, $"CheckSubscriberStatus: Exception checking status of client {ocv.Key} was: {exception.Message}");
                        SetConnectionProblem(ocv.Key, true);
                    }
                }
            } catch (Exception exception) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"CheckSubscriberStatus: Exception checking client status was: {exception}");
            } finally {
                // Re-arming in finally keeps the polling going even after an unexpected failure in
                // this pass.
                m_checkSubscriberStatusTimer.Change(m_checkSubscriberStatusDelay, Timeout.InfiniteTimeSpan);
                ThreadManager.ClearDebugName();
            }
        }

        #region Terminal

        private static string GetPasswordFilename() => Path.Combine(SystemFilePaths.ConfigFileDir, "AuthenticationConfiguration.cfg");

        /// <summary>
        /// When saving fails and the process is not set to terminate, the new password stays in
        /// memory but the file keeps the old one.
        /// </summary>
        private void SavePassword() {
            try {
                FileSerializableObject<AuthenticationConfiguration>.SerializeViaBinaryFormatter(new AuthenticationConfiguration(m_password), GetPasswordFilename());
            } catch (Exception exception) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Failed to save password because: {exception}");
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing file or an empty saved password leaves m_password unchanged, so the default or
        /// the last loaded value stays in use.
        /// </summary>
        private void LoadPassword() {
            try {
                AuthenticationConfiguration? authenticationConfiguration = null;
                if (File.Exists(GetPasswordFilename())) {
                    authenticationConfiguration = FileSerializableObject<AuthenticationConfiguration>.DeserializeViaBinaryFormatter(GetPasswordFilename(), new AuthenticationConfigurationBinder());
                }

                if (authenticationConfiguration != null && !string.IsNullOrEmpty(authenticationConfiguration.SavedPassword)) {
                    m_password = authenticationConfiguration.SavedPassword;
                }
            } catch (Exception exception) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Failed to load password because: {exception}");

                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds the authentication commands under the shared Network level, creating that level if
        /// it is not there yet.
        /// </summary>
        private void AddTerminalCommands() {
            CmdLevel networkCommandLevel = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");
            CmdLevel authenticationRootLevel = new CmdLevel("AUthDatabase", "Authentication Database - See who we've authenticated for connection.");
            authenticationRootLevel.AddCmd(new Cmd("Password", "Set or show the password.", PasswordCmd, new OptionalArgument("password", "A new password")));
            authenticationRootLevel.AddCmd(new Cmd("Subscribers", "Show the subscriber information.", SubscribersCmd));
            authenticationRootLevel.AddCmd(new Cmd("Channels", "Show the communication channels we have.", ChannelsCmd));
            authenticationRootLevel.AddCmd(new Cmd("ALlow", "Show/set remote connections allowed", AllowCmd, new OptionalArgument("allow", "Connections allowed t/f")));
            authenticationRootLevel.AddCmd(new Cmd("ACcept", "[key] Accept the subscriber with the given key, or all keys if no key is given", AcceptCmd, new OptionalArgument("key", "A subscriber key")));
            authenticationRootLevel.AddCmd(new Cmd("AUtomatic", "Show component types which can connect automatically to us", AutoCmd));
            networkCommandLevel.AddCmd(authenticationRootLevel);
        }

        private void AutoCmd() {
            System.Console.WriteLine("Component types which can auto connect:");
            lock (m_autoConnectComponents) {
                if (m_autoConnectComponents.Count == 0) {
                    System.Console.WriteLine("  No component types can auto connect.");
                } else {
                    foreach (NetworkComponentType networkComponentType in m_autoConnectComponents) {
                        System.Console.WriteLine("  {0} can auto connect.", networkComponentType);
                    }
                }
            }

            System.Console.WriteLine();
        }

        /// <summary>
        /// The key is a full dictionary key (IP address followed by component type text) as printed
        /// by the Subscribers command; an unknown key is ignored silently. With no key, every entry
        /// is accepted. Neither path raises the update event or issues a key; a key is issued on
        /// the subscriber's next key request.
        /// </summary>
        private void AcceptCmd(UserArgumentValues args) {
            if (args.ArgumentIsPresent("key")) {
                args.GetValueForArgument("key", out string ipKey);
                lock (m_subscriberInformation) {
                    if (m_subscriberInformation.TryGetValue(ipKey, out AuthenticatingSubscriberInformation? authenticatingSubscriberInformation)) {
                        authenticatingSubscriberInformation.ConnectionAccepted = true;
                        System.Console.WriteLine("Accepted subscriber with key \"{0}\"", ipKey);
                    }
                }
            } else {
                lock (m_subscriberInformation) {
                    foreach (var kvp in m_subscriberInformation) {
                        kvp.Value.ConnectionAccepted = true;
                        System.Console.WriteLine("Accepted subscriber with key \"{0}\"", kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// A value that is present sets the flag; with or without it, the current value is printed.
        /// </summary>
        private void AllowCmd(UserArgumentValues args) {
            if (args.ArgumentIsPresent("allow")) {
                args.GetBoolValueForArgument("allow", out bool allow);
                m_remoteConnectionsAllowed = allow;
            }

            System.Console.WriteLine("Remote connections allowed {0}", m_remoteConnectionsAllowed);
        }

        private void ChannelsCmd() {
            System.Console.WriteLine("Channels:");
            m_contextManager.Show("  ");
        }

        /// <summary>
        /// Prints entries under the dictionary lock, so subscriber updates wait until the listing
        /// finishes.
        /// </summary>
        private void SubscribersCmd() {
            System.Console.WriteLine("Subscribers:");
            System.Console.WriteLine();
            lock (m_subscriberInformation) {
                foreach (KeyValuePair<string, AuthenticatingSubscriberInformation> sub in m_subscriberInformation) {
                    System.Console.WriteLine("  Key [{0}]", sub.Key);
                    sub.Value.Show("    ");
                    System.Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// A given value is saved to the config file through the Password setter before the current
        /// password is printed.
        /// </summary>
        private void PasswordCmd(UserArgumentValues args) {
            if (args.ArgumentIsPresent("password") && args.GetValueForArgument("password", out string passwordAttempt)) {
                Password = passwordAttempt;
            }

            System.Console.WriteLine("Current password is \"{0}\"", m_password);
        }

        #endregion
    }
}
