/*
 * Wraps a device IO as an input driver, giving the base class the net IO index, cast to int, and
 * the trace source; it adds no behaviour of its own.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.Severity;

namespace RouterCard
{
    
    internal sealed class MidiInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;

        public MidiInputDriver(DeviceIO deviceIO, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
        }
        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }
    }
}
