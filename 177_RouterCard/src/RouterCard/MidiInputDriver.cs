/*
 * Wraps a device IO as a MIDI input driver: the base driver gets the index of the device's network
 * IO domain, and the device IO is exposed unchanged.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.Severity;
namespace RouterCard
{
    sealed class MidiInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;

        public MidiInputDriver(DeviceIO deviceIO, SeverityTraceSource trace) :
            base((int)((Domain)deviceIO.NetIO).Index, trace)
        {
            this.deviceIO = deviceIO;
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }
    }
}
