/*
 * Owns one UDP/OSC link to a remote device: an OscSender for outgoing messages and an OscListener
 * for incoming ones, each created, rebuilt or torn down as the enabled flag, target address, ports
 * and local address change. SetEnabled is the switch, and StartListener and StartSender both
 * return at once while the device is disabled. The port and local-address setters restart only a
 * link that is already running, while a new target address rebuilds both halves. Incoming messages
 * reach OscAddressCallback.InvokeHandlers through RegisterHandler, which needs a running listener.
 * Packets for unattached addresses go to handlers in a static list shared by all devices, and
 * SendMessage checks the address, the sender and the arguments before sending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.PriroraRugOsc.Comms;
using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Interface to the UDP/OSC layer for bidirectional communication with an OscDevice
    /// </summary>
    public class OscDevice : DisposableObject
    {
        /// <summary>
        /// Null means no local address has been chosen, and LocalIpAddress then reports
        /// IPAddress.Any.
        /// </summary>
        private IPAddress m_localIpAddress;
        private IPAddress m_ipAddress;
        /// <summary>
        /// Both ports are nullable; a null port makes StartListener or StartSender give up with an
        /// information trace.
        /// </summary>
        private ushort? m_localIncomingPort;
        private ushort? m_hostRxPort;
        private OscListener m_oscListener;
        private OscSender m_oscSender;
        /// <summary>
        /// Gates every connect path: the Start methods return at once while this is false, and only
        /// SetEnabled changes it.
        /// </summary>
        private bool m_enabled;
        
        /// <summary>
        /// One throttle is shared by the three warnings in SendMessage, so repeated failing sends
        /// of any kind are limited together.
        /// </summary>
        protected readonly HotThrottler m_hotThrottler 
            = new HotThrottler(0.2, 1000, 0.5);

        /// <summary>
        /// Static, so every device writes to the same trace source; many messages include Name to
        /// tell devices apart.
        /// </summary>
        protected internal static FilterableSeverityTraceSource TraceSource { get; } =
            new FilterableSeverityTraceSource("OscDevice", SourceLevels.Information);

        /// <summary>
        /// Static, so a handler added once runs for unknown addresses on every OscDevice instance.
        /// </summary>
        private static readonly List<Action<UnknownAddressEventArgs, OscDevice>> s_unknownAddressHandlers =
            new List<Action<UnknownAddressEventArgs, OscDevice>>();

        /// <summary>
        /// Raised by SetEnabled only when the enabled value actually changes.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> DeviceEnabledChanged;

        private IPAddress LocalIpAddress => m_localIpAddress ?? IPAddress.Any;

        public string Name { get; set; }

        public IPAddress IpAddress
        {
            get => m_ipAddress;
            // Only TrySetIpAddress assigns this, so every change goes through its parse, resolve
            // and equality steps.
            private set
            {
                m_ipAddress = value;
                TraceSource.TraceEvent(TraceEventType.Information, "{0}: IP address changed to {1}", Name, value);
            }
        }

        public ushort? HostRxPort
        {
            get => m_hostRxPort;
            private set
            {
                m_hostRxPort = value;
                TraceSource.TraceEvent(TraceEventType.Information, "{0}: Host Rx port changed to {1}", Name, value);
            }
        }

        public ushort? LocalIncomingPort
        {
            get => m_localIncomingPort;
            private set
            {
                m_localIncomingPort = value;
                TraceSource.TraceEvent(TraceEventType.Information, "{0}: Local incoming port changed to {1}", Name, value);
            }
        }

        public string ChannelNumberPlaceholder { get; set; }
        public string CustomPlaceholder { get; set; }
        public string CustomSubstitute { get; set; }
        
        /// <summary>
        /// True once a sender object exists, which StartSender allows even when its State is not
        /// Connected.
        /// </summary>
        public bool SendConnected => m_oscSender != null;
        
        /// <summary>
        /// True once a listener has been created and its Connect call has not thrown.
        /// </summary>
        public bool ReceiveConnected => m_oscListener != null;

        public OscDevice(string name, string ipAddress, ushort localIncomingPort, ushort hostRxPort,
            string channelNumberPlaceholder = null)
        {
            // Name is set first so the setter traces that follow include it.
            Name = name;
            // Runs while m_enabled is still false, so it only resolves and stores the address and
            // starts nothing.
            TrySetIpAddress(ipAddress);
            HostRxPort = hostRxPort;
            LocalIncomingPort = localIncomingPort;
            ChannelNumberPlaceholder = channelNumberPlaceholder;
        }

        /// <summary>
        /// Starts only the halves that are missing; a half whose start failed leaves its field null
        /// and is retried on the next call.
        /// </summary>
        public void TryConnectIfNotConnected()
        {
            if (m_enabled)
            {
                if (!SendConnected)
                    StartSender();

                if (!ReceiveConnected)
                    StartListener();
            }
        }

        public void Disconnect()
        {
            StopSender();
            StopListener();
        }

        /// <summary>
        /// Enables or disables the connection.  Calls TryConnectIfNotConnected.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            // Repeating the current value returns here, so DeviceEnabledChanged fires only on a
            // real change.
            if (enabled == m_enabled)
                return;

            m_enabled = enabled;

            if (enabled)
            {
                TryConnectIfNotConnected();
            }
            else
            {
                Disconnect();
            }

            // Raised after the connect or disconnect attempt, so handlers run once that attempt
            // has finished.
            DeviceEnabledChanged?.Invoke(this, m_enabled ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        public void SetLocalIpAddress(IPAddress ipAddress)
        {
            // Returns early only when a stored address equals the new one; when both are null, the
            // trace and the restart still run.
            if (m_localIpAddress != null && m_localIpAddress.Equals(ipAddress))
                return;

            m_localIpAddress = ipAddress;

            TraceSource.TraceEvent(TraceEventType.Information, "Local IP address changed to {0}", ipAddress);
            // Only the listener is restarted here; a running sender keeps the local address it was
            // started with until another path restarts it.
            TryRestartListener();
        }

        public void TrySetIpAddress(string ipAddressOrHostName)
        {
            IPAddress newIPAddress;

            // Null or empty input becomes IPAddress.None, which both Start methods treat as having
            // no target, so they do not connect.
            if (string.IsNullOrEmpty(ipAddressOrHostName))
            {
                newIPAddress = IPAddress.None;
            }
            else
            {
                // Text that does not parse as an address is looked up as a host name; a failed
                // TryParse leaves newIPAddress null.
                if (!IPAddress.TryParse(ipAddressOrHostName, out newIPAddress))
                {
                    try
                    {
                        // Takes the first IPv4 result, so a name that resolves only to IPv6
                        // addresses is reported as unresolved and newIPAddress stays null.
                        var result = Dns.GetHostAddresses(ipAddressOrHostName)
                            .FirstOrDefault(n => n.AddressFamily == AddressFamily.InterNetwork);

                        if (result != null)
                        {
                            newIPAddress = result;
                        }
                        else
                        {
                            TraceSource.TraceEvent(TraceEventType.Warning,
                                "Could not resolve an IP address or host name from " + ipAddressOrHostName);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from the DNS lookup is traced and not rethrown, and
                        // newIPAddress stays null.
                        TraceSource.TraceEvent(TraceEventType.Warning,
                            "An exception occurred when attempting to set the IP address to " + ipAddressOrHostName +
                            ": " + e);
                    }
                }
            }

            // The null guard covers the first call from the constructor; an unchanged address
            // returns without touching either link.
            if (IpAddress != null && IpAddress.Equals(newIPAddress))
                return;
            
            IpAddress = newIPAddress;
            // Both halves are rebuilt because the sender sends to this address and the listener
            // uses it in its loopback and None checks.
            if (m_enabled)
            {
                Disconnect();
                TryConnectIfNotConnected();
            }
        }

        public void SetIncomingPort(ushort? portNumber)
        {
            LocalIncomingPort = portNumber;
            // Restarts only a running listener; if none is running, the new port takes effect on
            // the next TryConnectIfNotConnected.
            TryRestartListener();
        }

        public void SetHostRxPort(ushort? portNumber)
        {
            HostRxPort = portNumber;
            // Restarts only a running sender; if none is running, the new port is used by the next
            // StartSender.
            TryRestartSender();
        }

        /// <summary>
        /// Add a method which will be invoked to handle messages sent to an appropriate OSC address, but are not
        /// attachable to any OSC address registered with this object.
        /// </summary>
        public static void AddUnknownAddressHandler(Action<UnknownAddressEventArgs, OscDevice> handler)
        {
            s_unknownAddressHandlers.Add(handler);
        }

        private void ListenerUnknownAddressHandler(object sender, UnknownAddressEventArgs unknownAddressEventArgs)
        {
            // The level check wraps the trace, so nothing is formatted unless verbose output is
            // enabled.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                TraceSource.TraceEvent(TraceEventType.Verbose,
                    "Received packet for unknown address ({0}) from {1}", unknownAddressEventArgs.Address,
                    Name ?? "Un-named device");
            }

            // Each handler receives this device as its second argument, so a shared handler can
            // tell which device got the packet.
            foreach (var handler in s_unknownAddressHandlers)
            {
                handler(unknownAddressEventArgs, this);
            }
        }

        protected internal void RegisterHandler(string address, OscAddressCallback handler)
        {
            // Works on one snapshot of the field, so the null check, Detach and Attach all use the
            // same listener even if the field is replaced meanwhile.
            var listener = m_oscListener;
            if (listener == null)
            {
                // Without a listener, the registration is dropped rather than queued;
                // HandleListenerRestarted runs after each start, once m_oscListener is set, and is
                // a point where registration can succeed.
                TraceSource.TraceEvent(TraceEventType.Verbose,
                    "Cannot add handler for address {0} to {1} as the OscListener has not been started.",
                    address, Name);
                return;
            }

            // handler.InvokeHandlers creates a new delegate each time, but delegates for the same
            // target and method are equal, so this can match an earlier attachment of the same
            // handler.
            listener.Detach(address, handler.InvokeHandlers); //In case of odd multiple registration, detach first

            TraceSource.TraceEvent(TraceEventType.Verbose, "Adding handler for address {0} to {1}", address, Name);
            listener.Attach(address, handler.InvokeHandlers);
        }

        protected internal void RemoveHandlerForOscAddress(string address, OscAddressCallback handler)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, "Removing handler for address {0} to {1}", address, Name);
            // Does nothing when no listener is running.
            m_oscListener?.Detach(address, handler.InvokeHandlers);
        }
        
        protected internal bool SendMessage(string oscAddress, params object[] oscArguments)
        {
            // Checks run in the order address, sender, arguments, so the first failure decides
            // which warning is traced. Examples: null or "" returns false silently, while "mix"
            // (no leading slash) or "/mix fader" (space) traces a warning unless throttled.
            if (!OscAddressHelpers.IsValidAddressString(oscAddress))
            {
                if (!string.IsNullOrEmpty(oscAddress))
                {
                    //we have an unformed Osc address which shouldn't be used (Osc control assumes
                    //each widget of a type has one, but some control surfaces actually won't (eg.
                    //Scribble Strips), so we don't want to warn continuously or we generate plenty
                    //of warnings and tremendous noise.
                    if (!m_hotThrottler.ShouldThrottle())
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning,
                            "Cannot send message: invalid OSC address: " + oscAddress + ".");
                    }
              
                }

                return false;
            }

            // A snapshot of the field, so the null check and Send use the same sender.
            var oscSenderCopy = m_oscSender;
            if (oscSenderCopy == null)
            {
                if (!m_hotThrottler.ShouldThrottle())
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, "Cannot send message: OscSender has not been started.");
                }
                
                return false;
            }

            // When the caller passes only an address, oscArguments is an empty array, which passes
            // this check, and a message with no arguments is sent.
            if (!OscArgumentsAreValid(oscAddress, oscArguments))
            {
                if (!m_hotThrottler.ShouldThrottle())
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, "Cannot send message: invalid OSC arguments.");
                }
                
                return false;
            }

            // The text form of the arguments is built only for the verbose trace below.
            var argString = oscArguments?.Select(n => n.ToString()).AsString(false, false, " ");

            TraceSource.TraceEvent(TraceEventType.Verbose,
                "Sending arguments {0} to OSC address {1}", argString, oscAddress);

            oscSenderCopy.Send(new OscMessage(oscAddress, oscArguments));

            return true;
        }

        #region Listener management
        private void StopListener()
        {
            try
            {
                // An exception from Close or Dispose is caught and traced, and the steps after it
                // in the try are skipped.
                m_oscListener?.Close();
                m_oscListener?.Dispose();
                m_oscListener = null;

                TraceSource.TraceEvent(TraceEventType.Verbose, "Listener stopped.");
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, e.ToString());
            }
        }

        private void TryRestartListener()
        {
            // Quit early if a listener has not been started, and this device is not enabled.
            if (m_oscListener == null || !m_enabled)
                return;

            // Stopping first releases the current binding before a new listener is created with
            // the updated port or local address.
            StopListener();
            StartListener();
        }

        private void StartListener()
        {
            try
            {
                // Local copies, so the loopback substitution below does not change the stored
                // addresses.
                var listenerLocalIpAddress = LocalIpAddress;
                var listenerIpAddress = IpAddress;

                //We set the listener to listen to only localhost if either the machine IP (local) or target IP
                //for the device are set to 127.0.0.1
                if (IPAddress.IsLoopback(listenerLocalIpAddress) || IPAddress.IsLoopback(listenerIpAddress))
                {
                    listenerLocalIpAddress = IPAddress.Loopback;
                }

                // IPAddress.None, which TrySetIpAddress stores for an empty name, means the device
                // has no target, so nothing listens.
                if (!m_enabled
                    || listenerLocalIpAddress == null
                    || listenerIpAddress == null
                    || listenerIpAddress.Equals(IPAddress.None))
                    return;

                // A null or out-of-range port stops here with an information trace, leaving
                // m_oscListener null.
                if (LocalIncomingPort == null || !PortHelpers.PortIsWithinRange(LocalIncomingPort.Value))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, "Listen port is out of valid range.");
                    return;
                }

                // A port that is already in use is reported with a warning, and no attempt is made
                // to open it.
                if (PortHelpers.UdpPortIsInUse(LocalIncomingPort.Value, TraceSource))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning,
                        "Listen port {0} is already in use. There will be no attempt to listen for messages from this device.",
                        m_localIncomingPort);
                    return;
                }

                var listener = new OscListener(Name, listenerLocalIpAddress, LocalIncomingPort.Value);
                listener.UnknownAddress += ListenerUnknownAddressHandler;
                // On a Connect failure, the subscription is undone and the listener disposed
                // before rethrowing to the outer catch, so m_oscListener stays null and a later
                // TryConnectIfNotConnected retries.
                try
                {
                    listener.Connect();
                }
                catch
                {
                    listener.UnknownAddress -= ListenerUnknownAddressHandler;
                    listener.Dispose();
                    throw;
                }

                // Stored only after Connect succeeds, and the hook runs afterwards; an exception
                // from an override is traced by the outer catch with the listener already stored.
                m_oscListener = listener;
                TraceSource.TraceEvent(TraceEventType.Verbose, "Listener started.");

                HandleListenerRestarted();
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, e.ToString());
            }
        }
        #endregion
        #region Sender management
        private void StopSender()
        {
            try
            {
                m_oscSender?.Close();
                m_oscSender = null;

                TraceSource.TraceEvent(TraceEventType.Verbose, "Sender stopped.");
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, e.ToString());
            }
        }

        private void TryRestartSender()
        {
            // Quit early if a sender has not been started.
            if (m_oscSender == null || !m_enabled)
                return;

            // Stopping first closes the current socket before a new sender is built with the
            // updated remote port.
            StopSender();
            StartSender();
        }

        private void StartSender()
        {
            try
            {
                var senderLocalIpAddress = LocalIpAddress;
                var senderIpAddress = IpAddress;

                //We set the sender to use only localhost if either the machine IP (local) or target IP
                //for the device are set to 127.0.0.1
                if (IPAddress.IsLoopback(senderLocalIpAddress) || IPAddress.IsLoopback(senderIpAddress))
                {
                    senderLocalIpAddress = senderIpAddress = IPAddress.Loopback;
                }

                if (!m_enabled
                    || senderLocalIpAddress == null
                    || senderIpAddress == null
                    || senderIpAddress.Equals(IPAddress.None))
                    return;
                if (HostRxPort == null || !PortHelpers.PortIsWithinRange(HostRxPort.Value))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, "Invalid remote listen port.");
                    return;
                }

                // The local send port comes from OscDevices.Initialise, is zero until that runs,
                // and is the same for every device.
                var sender = new OscSender(senderLocalIpAddress, OscDevices.LocalSendPort, senderIpAddress,
                    HostRxPort.Value);
                try
                {
                    sender.Connect();
                }
                catch
                {
                    // Disposes the failed sender and rethrows to the outer catch, so m_oscSender
                    // stays null and the next connect attempt retries.
                    sender.Dispose();
                    throw;
                }

                TraceSource.TraceEvent(TraceEventType.Verbose, "Sender started.");

                // A sender whose State is not Connected is still stored, with a warning, so
                // SendConnected reports true and TryConnectIfNotConnected does not replace it.
                if (sender.State != OscSocketState.Connected)
                    TraceSource.TraceEvent(TraceEventType.Warning, "OscSender not connected.");

                m_oscSender = sender;
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, e.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Rejects a null array, which is what SendMessage receives when a single explicit null is
        /// passed to its params, and any null element; an empty array is accepted. Example: ("/a",
        /// 1, null) fails, while ("/a") passes.
        /// </summary>
        protected bool OscArgumentsAreValid(string address, object[] arguments)
        {
            //null Osc arguments are not allowed (empty OSC args are) so catch them here
            if (arguments == null || arguments.Any(n => n == null))
                return false;

            return true;
        }

        /// <summary>
        /// Called after each successful StartListener, once m_oscListener is set, so
        /// RegisterHandler calls made from an override reach the new listener.
        /// </summary>
        protected virtual void HandleListenerRestarted()
        {
        }

        /// <summary>
        /// Base disposal runs first; the sender and listener are disposed only on the managed path.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            base.Dispose(canDisposeManagedResources);

            if (canDisposeManagedResources)
            {
                // ReSharper disable once UseNullPropagation
                if (m_oscSender != null)
                {
                    m_oscSender.Dispose();
                }

                m_oscListener?.Dispose();
            }
        }
    }
}
