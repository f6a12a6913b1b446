/*
 * Abstract singleton that holds per-port DAW state: the DAW type, the active protocol interface
 * and a callback handler for each port. SetPortDawType replaces a port's interface. It builds a
 * HUI or MCU interface, installs the port's callback handler on it, configures the port and starts
 * handshaking, and only then disposes the old interface and stores the new one. A type of None
 * resets the port instead. SendMessage picks the destination ports from the outgoing port
 * behaviour, sends to each port's interface and merges the per-port tally expectations. Derived
 * classes supply the port reset and configure steps and the master/extender layout, and each of
 * the two dictionaries is guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl.Assigner
{
    public abstract class DawControlManager : IManagesDawPorts
    {
        public const bool UseHandshakingDefaultValue = true;

        /// <summary>
        /// Called when a port ends up with no interface, i.e. DawType.None or an unsupported type;
        /// a false return is only traced.
        /// </summary>
        protected abstract bool TryResetPort(int portNum, MidiPortMode mode);
        /// <summary>
        /// Called with the new interface's protocol handler after the callback handler has been
        /// installed on it.
        /// </summary>
        protected abstract bool TryConfigurePort(int portNum, MidiPortMode newMode, IMidiInterface midiInterface);

        public abstract bool GetIsMasterPort(int portNum);
        /// <summary>
        /// SendMessage reads element 0 of this list for SendOnFirstPort, so the list must be
        /// non-empty for any port that uses that behaviour.
        /// </summary>
        public abstract IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum);

        /// <summary>
        /// Every reset and configure call uses this mode, whatever the protocol.
        /// </summary>
        private const MidiPortMode dawPortMode = MidiPortMode.Daw;

        /// <summary>
        /// Created once per port in the constructor and never replaced, so the same handler is
        /// installed on each new interface for that port.
        /// </summary>
        private readonly Dictionary<int, CallbackDawActionHandler> callbackDawActionHandlers =
            new Dictionary<int, CallbackDawActionHandler>();
        
        /// <summary>
        /// Holds null for a port that has no protocol.
        /// </summary>
        private readonly Dictionary<int, IDawControlInterface> dawControlInterfaces =
            new Dictionary<int, IDawControlInterface>();
        
        private readonly object dawControlInterfacesLock = new object();

        private readonly Dictionary<int, DawType> portDawTypes = new Dictionary<int, DawType>();
        private readonly object portDawTypesLock = new object();

        /// <summary>
        /// Fills every dictionary for each port regular, so indexer lookups by a valid port number
        /// never miss.
        /// </summary>
        protected DawControlManager()
        {
            PriroraAssert.Assert(TheDawControlManager == null, "DawControlManager: There can be only one.");
            // DawControlMessageHandler reads this static to register callbacks and send messages.
            TheDawControlManager = this;
            foreach (int portNum in AssignerRegularity.PerDawControlMidiPort.AllRegulars())
            {
                portDawTypes[portNum] = DawType.None;
                dawControlInterfaces[portNum] = null;
                callbackDawActionHandlers[portNum] = new CallbackDawActionHandler(this, portNum);
            }
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(nameof(DawControlManager), SourceLevels.Information);

        private static DawControlManager s_theDawControlManager;

        public static DawControlManager TheDawControlManager
        {
            get => s_theDawControlManager;
            private set => s_theDawControlManager = value;
        }

        public CallbackDawActionHandler GetCallbackDawActionHandler(int portNum)
        {
            PriroraAssert.Assert(
                portNum >= AssignerRegularity.PerDawControlMidiPort.Min() &&
                portNum <= AssignerRegularity.PerDawControlMidiPort.Max(),
                $"DawControlManager: GetCallbackDawActionHandler: Port number out of range at {portNum}");
            // Returns null for a port that is not in the dictionary.
            callbackDawActionHandlers.TryGetValue(portNum, out var funcs);
            return funcs;
        }

        public IDawControlInterface GetDawControlInterface(int portNum)
        {
            // This locks dawControlInterfacesLock, as every other access does, so it excludes the
            // writers in SetPortDawType.
            lock (dawControlInterfacesLock)
            {
                // For an unknown port the error is traced and null is returned.
                if (!dawControlInterfaces.TryGetValue(portNum, out var currInterface))
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "GetDawMidiInterface called with invalid portNum {0}", portNum);

                return currInterface;
            }
        }

        /// <summary>
        /// Setting the type a port already has returns early, so a different useHandshaking value
        /// has no effect then; SetUseHandshakingForDawPort changes it for the current interface.
        /// </summary>
        public void SetPortDawType(int portNum, DawType dawType, bool useHandshaking = UseHandshakingDefaultValue)
        {
            if (!IsValidPortNumber(portNum))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetPortDawType passed invalid portNum {0}", portNum);
                return;
            }
            
            var bDawChanged = false;
            bool masterPort = GetIsMasterPort(portNum);

            lock (portDawTypesLock)
            {
                // The new type is stored before the interface is built, outside the interface
                // lock, so GetDawPortType can report it while the swap is still under way.
                if (portDawTypes[portNum] != dawType)
                {
                    bDawChanged = true;
                    portDawTypes[portNum] = dawType;
                }
            }

            IDawControlInterface newInterface;

            if (!bDawChanged)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SetPortDawType DAW control port {0} already set to {1} {2}.", portNum,
                    dawType.ToDescription(), masterPort ? "Master" : "Extender");
                return;
            }

            // HUI is checked first, so a type for which both predicates are true gets a
            // HuiInterface.
            if (dawType.IsHuiProtocolBased())
            {
                newInterface = new HuiInterface(masterPort, useHandshaking);
            }
            else if (dawType.IsMcuProtocolBased())
            {
                newInterface = new McuInterface(masterPort, dawType, useHandshaking);
            }
            else if (dawType == DawType.None)
            {
                newInterface = null;
            }
            else
            {
                // An unsupported type is treated like None: the port is reset and left without an
                // interface, after an error trace and an assert.
                newInterface = null;
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    $"Cannot create an IDawControlInterface for the protocol \"{dawType}\"");
                PriroraAssert.Assert(false, "An IDawControlInterface cannot be created for " + dawType);
            }

            if (newInterface == null)
            {
                if (TryResetPort(portNum, dawPortMode) == false)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        $"Could not reset the MidiPortMode of port number {portNum}");
                }
            }
            else
            {
                // The callback handler is installed before the port is configured and before
                // handshaking starts.
                newInterface.DawProtocolHandler.InstallCallbackDawActionHandler(
                    GetCallbackDawActionHandler(portNum));
                if (TryConfigurePort(portNum, dawPortMode, newInterface.DawProtocolHandler) == false)
                {
                    // A configuration failure only asserts; handshaking is still started and the
                    // interface is still stored.
                    PriroraAssert.Assert(false, $"Failed to set IP MIDI port to {dawPortMode}");
                }
                    
                newInterface.DawControlProtocolConnectionManager.StartConnectionHandshaking();
            }

            // The old interface is disposed if it implements IDisposable, and the swap happens
            // under the same lock that all readers take.
            lock (dawControlInterfacesLock)
            {
                (dawControlInterfaces[portNum] as IDisposable)?.Dispose();
                dawControlInterfaces[portNum] = newInterface;
            }
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "SetPortDawType set {0} to {1} {2}.", portNum,
                dawType.ToDescription(), masterPort ? "Master" : "Extender");
        }

        /// <summary>
        /// Affects only the interface present now; with no interface nothing changes, and a later
        /// SetPortDawType uses its own argument.
        /// </summary>
        public void SetUseHandshakingForDawPort(int portNum, bool useHandshaking)
        {
            if (!IsValidPortNumber(portNum))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "SetUseHandshakingForDawPort passed invalid portNum {0}", portNum);
                return;
            }

            IDawControlInterface dawControlInterface;
            lock (dawControlInterfacesLock)
            {
                dawControlInterface = dawControlInterfaces[portNum];
            }

            if (dawControlInterface != null)
            {
                dawControlInterface.DawControlProtocolConnectionManager.ShouldProcessHandshakeMessages =
                    useHandshaking;
            }
        }

        /// <summary>
        /// An explicit behaviour overrides the one the protocol handler gives for the message; with
        /// neither, StraightThrough is used.
        /// </summary>
        public void SendMessage(int portNum, int portChannel, DawControlMessage dawControlMessage,
            DawControlValue value, out bool? tallyExpected,
            OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour = null)
        {
            OutgoingMessagePortBehaviour messagePortBehaviour;
            if (outgoingMessagePortBehaviour != null)
            {
                messagePortBehaviour = (OutgoingMessagePortBehaviour) outgoingMessagePortBehaviour;
            }
            else
            {
                IDawControlInterface dawControlInterface;
                lock (dawControlInterfacesLock)
                {
                    // No range check here, so an unknown portNum makes the dictionary indexer
                    // throw KeyNotFoundException.
                    dawControlInterface = dawControlInterfaces[portNum];
                }

                messagePortBehaviour = dawControlInterface?.DawProtocolHandler.GetOutgoingMessagePortBehaviour(
                        dawControlMessage) ??
                    OutgoingMessagePortBehaviour.StraightThrough;
            }

            IReadOnlyList<int> allPortsOnSameDawAsPort = GetAllPortsOnSameDawAsPort(portNum);
            IReadOnlyList<int> destinationPorts;
            // Example with ports 1, 2 and 3 on one DAW and portNum 2: StraightThrough sends to
            // [2], SendOnFirstPort to [1] and SendOnAllPorts to [1, 2, 3].
            switch (messagePortBehaviour)
            {
                case OutgoingMessagePortBehaviour.StraightThrough:
                    destinationPorts = new[] {portNum};
                    break;
                case OutgoingMessagePortBehaviour.SendOnFirstPort:
                    destinationPorts = new[] {allPortsOnSameDawAsPort[0]};
                    break;
                case OutgoingMessagePortBehaviour.SendOnAllPorts:
                    destinationPorts = allPortsOnSameDawAsPort;
                    break;
                default:
                    // An unsupported behaviour sends nothing, and tallyExpected stays false.
                    destinationPorts = Array.Empty<int>();
                    s_trace.TraceEvent(TraceEventType.Error, $"SendMessage got unsupported port behaviour {messagePortBehaviour}");
                    break;
            }

            SendMessageToInterfaces(destinationPorts, portChannel, dawControlMessage, value, out tallyExpected);
        }

        /// <summary>
        /// Ports without an interface are skipped. The merged result is true if any port reports
        /// true, otherwise null if any port reports null, otherwise false. For example, false,
        /// null, true gives true, and false, null gives null.
        /// </summary>
        private void SendMessageToInterfaces(IReadOnlyList<int> destinationPorts, int portChannel,
            DawControlMessage dawControlMessage, DawControlValue value, out bool? tallyExpected)
        {
            tallyExpected = false;
            foreach (int portNum in destinationPorts)
            {
                IDawControlInterface dawControlInterface = GetDawControlInterface(portNum);
                if (dawControlInterface != null)
                {
                    // The switch is checked first, so the interpolated string is only built when
                    // verbose tracing is on.
                    if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0,
                            $"SendMessageToInterfaces: sending out message {dawControlMessage} on port {portNum} channel {portChannel} with value {value}");
                    }

                    dawControlInterface.DawProtocolHandler.SendMessageToDaw(portChannel, dawControlMessage,
                        value, out var portTallyExpected);

                    if (portTallyExpected == true)
                    {
                        tallyExpected = true;
                    }
                    else if (portTallyExpected == null && tallyExpected == false)
                        //but don't override true, always ends at false or null
                        tallyExpected = null;
                }
            }
        }

        /// <summary>
        /// No range check; an unknown port makes the dictionary indexer throw.
        /// </summary>
        public DawType GetDawPortType(int portNum)
        {
            lock (portDawTypesLock)
            {
                return portDawTypes[portNum];
            }
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        protected static bool IsValidPortNumber(int portNumber)
        {
            return portNumber >= AssignerRegularity.PerDawControlMidiPort.Min() &&
                   portNumber <= AssignerRegularity.PerDawControlMidiPort.Max();
        }
    }
}
