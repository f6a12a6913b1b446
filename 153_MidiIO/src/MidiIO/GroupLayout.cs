namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The filter stage that carries routed MIDI data.
    /// </summary>
    public sealed class GroupLayout : MenuStreamPaneSite<TextFileEventArgs, MemoryList>
    {
    }
}
