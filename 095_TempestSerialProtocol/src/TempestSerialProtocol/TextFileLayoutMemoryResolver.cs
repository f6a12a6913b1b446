/*
 * Abstract base for extracting a software version from a received message, which reports zero for
 * any message.
 */
namespace TempestSerialProtocol
{
    internal abstract class TextFileLayoutMemoryResolver : PRIRORA.TempestSerialProtocol.IExtractsSoftwareVersion
    {
        protected TextFileLayoutMemoryResolver()
        {
        }

        public uint ExtractSoftwareVersion(PRIRORA.TempestSerialProtocol.RxMessage rxMessage)
        {
            // The message is never read, so any input, including null, yields zero.
            return 0u;
        }
    }
}
