using System;
using PRIRORA.IpMidi.Connectivity;
using PRIRORA.IpMidi.Drivers;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using MidiMessage = PRIRORA.NetworkTypes.MidiLib.MidiMessage;

namespace PRIRORA.IpMidi
{
    /// <summary>
    /// One ipMIDI port: its multicast UDP client, the MIDI handler that passes what the port receives
    /// to the MIDI interface installed for the port's mode (a DAW control protocol, the timecode
    /// reader), and the port's MIDI input and output drivers on the MIDI routing. Its handler is
    /// MidiUtilsLib's, which the timecode port's MTC handler and the DAW control managers install on.
    /// </summary>
    public class IpMidiPort : IMidiPort
    {
        private readonly object _modeLock = new object();
        private readonly PriroraUdpClient _udpClient;
        private MidiPortMode _portMode;

        public IpMidiPort(int index, int udpPort, NetAdapterId? netAdapterId)
        {
            Index = index;
            MidiHandler = new MidiUtilsLib.MidiHandler(this);
            InputDriver = new IpMidiInputDriver(index);
            OutputDriver = new IpMidiOutputDriver(index, this);
            _udpClient = new PriroraUdpClient(udpPort, netAdapterId);
            _udpClient.SetReceivedPacketHandler(OnPacketReceived);
            // Received packets are handed on while an interface is installed or the input driver
            // is routed; the port always sends.
            MidiHandler.MidiInterfaceInstalledChanged += (sender, e) => UpdateReceiveEnabled();
            InputDriver.AcceptingMessagesChanged += (sender, e) => UpdateReceiveEnabled();
            _udpClient.SendEnabled = true;
        }

        public int Index { get; }

        public MidiUtilsLib.MidiHandler MidiHandler { get; }

        public IpMidiInputDriver InputDriver { get; }

        public IpMidiOutputDriver OutputDriver { get; }

        public MidiPortMode PortMode
        {
            get { lock (_modeLock) { return _portMode; } }
        }

        public event EventHandler PortModeChanged;

        /// <summary>
        /// Installs the interface for a mode; a port in another mode must be reset first.
        /// </summary>
        public bool TryConfigurePort(MidiPortMode newMode, MidiUtilsLib.IMidiInterface midiInterface)
        {
            lock (_modeLock)
            {
                if (newMode == MidiPortMode.None || (_portMode != MidiPortMode.None && _portMode != newMode))
                {
                    return false;
                }
                _portMode = newMode;
                MidiHandler.InstallMidiInterface(midiInterface);
            }
            PortModeChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Removes the interface of the given mode; fails when the port is in another mode.
        /// </summary>
        public bool TryResetPort(MidiPortMode mode)
        {
            lock (_modeLock)
            {
                if (_portMode != mode)
                {
                    return false;
                }
                _portMode = MidiPortMode.None;
                MidiHandler.InstallMidiInterface(null);
            }
            PortModeChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void TxMsg(byte[] data, int msDelayAfterSend = 0)
        {
            _udpClient.SendData(data, msDelayAfterSend);
        }

        public void SendData(MidiMessage midiMessage)
        {
            TxMsg(midiMessage.Message);
        }

        public override string ToString()
        {
            return $"ipMIDI port {Index} ({PortMode})";
        }

        private void UpdateReceiveEnabled()
        {
            _udpClient.ReceiveEnabled = MidiHandler.MidiInterfaceInstalled || InputDriver.AcceptingMessages;
        }

        private void OnPacketReceived(byte[] receivedBytes)
        {
            if (InputDriver.AcceptingMessages)
            {
                InputDriver.ProcessMidiData(receivedBytes, receivedBytes.Length);
            }
            MidiHandler.RxSingleMessage(receivedBytes);
        }
    }
}
