/*
 * Strategy for decoding a version value from a reply, used by the version query.
 */
namespace TempestSerialProtocol
{
    public interface ResourceStreamStubLoader
    {
        uint ConnectWindow(ToolbarTreeStubLoader reply);
    }
}
