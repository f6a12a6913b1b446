/*
 * Exposes events raised when a directory dictionary or text file tree is ready, or when the data
 * is cleared.
 */
namespace GraphicsAssigner
{
    public interface IDirectoryEvents
    {
        event DirectoryDictionaryHandler DirectoryDictionaryReady;
        event TextFileTreeHandler TextFileTreeReady;
        event ClearedHandler Cleared;
    }
}
