/*
 * Filters footswitch events between a TileInput and a downstream handler: the constructor
 * registers this object with the tile input, and SetTileInputHandler sets who receives what
 * passes. The first event after construction or InitOnTileConnection is only logged as a presence
 * probe, and later non-zero events are dropped until a zero has been seen.
 */
using System.Diagnostics;
using PRIRORA.RalneRen;
using PRIRORA.Severity;

namespace PRIRORA.DeviceManagement.IO
{
    public class FootswitchInput :
        IReportsTileInput,
        IHandlesTileInput
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FootswitchInput", SourceLevels.Information);

        private IHandlesTileInput _footSwitchInputHandler = null;
        private readonly string _diagLabel;

        private bool _probeCompleted = false;
        private bool _switchReleased = false;

        public FootswitchInput(TileInput switchTileInput, string switchDiagLabel)
        {
            _diagLabel = switchDiagLabel;
            switchTileInput.SetTileInputHandler(this);
        }

        void IReportsTileInput.SetTileInputHandler(IHandlesTileInput handler)
        {
            _footSwitchInputHandler = handler;
        }

        void IHandlesTileInput.HandleEvent(int i)
        {
            // The probe event is never forwarded, and a zero value is reported as a
            // normally-closed switch.
            if (!_probeCompleted)
            {
                s_trace.TraceEvent(TraceEventType.Information, $@"{_diagLabel} detected as {(i == 0 ? @"normally-closed switch (or not present with mono jack in other socket)" : @"not present (or unsupported normally-open switch)")}");
                _probeCompleted = true;
            }
            else
            {
                // Zero events always pass, but a non-zero one needs an earlier zero, e.g. a probe
                // of 1, then 1 is dropped, 0 is passed and the next 1 is passed.
                if (!_switchReleased && i != 0)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, $@"{_diagLabel}: Ignoring initial press as no previous release has been received");
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, $@"{_diagLabel}: Passing on footswitch input {i}");
                    _footSwitchInputHandler?.HandleEvent(i);
                }
            }

            // This runs after forwarding, so a zero probe also counts as a release.
            _switchReleased |= (i == 0);
        }

        public void InitOnTileConnection()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, $@"{_diagLabel}: Resetting footswitch on tile connection");
            _switchReleased = false;
            _probeCompleted = false;
        }
    }
}
