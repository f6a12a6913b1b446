using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.IpMidi.MidiTimecode;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi
{
    /// <summary>
    /// The console's ipMIDI ports, one for each PerIpMidiPort regular (port n on UDP port 21927 + n,
    /// the numbering its UDP client counts from), the ipMIDI timecode port, and the IpMidi console
    /// commands.
    /// </summary>
    public class IpMidiManager
    {
        public const int FirstUdpPort = 21928;

        private readonly Dictionary<int, IpMidiPort> _ipMidiPorts = new Dictionary<int, IpMidiPort>();

        private IpMidiManager()
        {
            foreach (int portNumber in AssignerRegularity.PerIpMidiPort.AllRegulars())
            {
                _ipMidiPorts[portNumber] = new IpMidiPort(portNumber, FirstUdpPort + portNumber - 1, null);
            }
            IpMidiTimecodePort = new IpMidiTimecodePort();

            var cmdLevel = new CmdLevel("IpMidi", "ipMIDI commands");
            cmdLevel.AddCmd(new global::IpMidi.ByteRecorderCmd().Command);
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        public static IpMidiManager Instance => Singleton<IpMidiManager>.Instance;

        public IpMidiTimecodePort IpMidiTimecodePort { get; }

        /// <summary>
        /// The rule the port users check a mode against (null until the server's ipMIDI start step).
        /// </summary>
        public IInhibitsIpMidiPortMode MidiPortModeInhibitor { get; private set; }

        /// <summary>
        /// The server's ipMIDI start step: the ports are made with the manager; this gives them the
        /// server's port mode rule.
        /// </summary>
        public void CreateIpMidiPorts(IInhibitsIpMidiPortMode portModeInhibitor)
        {
            MidiPortModeInhibitor = portModeInhibitor;
        }

        /// <summary>
        /// Null for a number that is no ipMIDI port.
        /// </summary>
        public IpMidiPort GetIpMidiPort(int portNumber)
        {
            return _ipMidiPorts.TryGetValue(portNumber, out IpMidiPort port) ? port : null;
        }
    }
}
