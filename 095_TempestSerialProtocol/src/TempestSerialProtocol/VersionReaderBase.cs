/*
 * Abstract version reader whose ConnectWindow ignores the reply and always returns 0.
 */
namespace TempestSerialProtocol
{
    internal abstract class VersionReaderBase : ResourceStreamStubLoader
    {
        protected VersionReaderBase()
        {
        }

        public uint ConnectWindow(ToolbarTreeStubLoader reply)
        {
            return 0;
        }
    }
}
