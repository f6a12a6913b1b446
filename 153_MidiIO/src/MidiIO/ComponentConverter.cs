/*
 * Destination contract: a BitmapTokenPaneSite over TextFileEventArgs and MemoryList that also
 * raises line.
 */
namespace MidiIO
{
    public interface ComponentConverter: RoutingEngine.BitmapTokenPaneSite<TextFileEventArgs, MemoryList>
    {
        event System.EventHandler<MemoryList> line;
    }
}
