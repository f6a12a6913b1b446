/*
 * Wraps a device I/O as a MIDI input driver whose index comes from the I/O's network index, and
 * keeps the device I/O reachable for registration.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.Severity;

namespace RouterCard
{
    internal sealed class RouterCardMidiInput : InputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO m_NavigateFunction;

        public RouterCardMidiInput(PRIRORA.IODevice.DeviceIO navigateFunction, SeverityTraceSource trace)
            : base(navigateFunction.NetIO.Index, trace)
        {
            m_NavigateFunction = navigateFunction;
        }

        public PRIRORA.IODevice.DeviceIO NavigateFunction { get { return m_NavigateFunction; } }
    }
}
