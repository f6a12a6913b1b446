using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// A routable source of MIDI messages (an input driver, or a source that generates output
    /// actions); the destinations it is routed to sum its messages.
    /// </summary>
    public interface IMidiSource : ITriggerSelriFen<MidiInputEventArgs>
    {
    }
}
