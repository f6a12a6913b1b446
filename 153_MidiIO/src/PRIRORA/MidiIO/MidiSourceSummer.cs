using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Adds together one or more MIDI streams.
    /// </summary>
    public sealed class MidiSourceSummer : SourceSummer<IMidiSource,MidiInputEventArgs>
    {
        /// <summary>
        /// Adds nothing to the base; it fixes the type arguments for MIDI so destinations can
        /// create one directly.
        /// </summary>
        public MidiSourceSummer() {}
    }
}
