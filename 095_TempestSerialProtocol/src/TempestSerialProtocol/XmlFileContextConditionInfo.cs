/*
 * Abstract base whose version extraction ignores the received message and always returns zero.
 */
using PRIRORA.TempestSerialProtocol;

namespace TempestSerialProtocol
{
    internal abstract class XmlFileContextConditionInfo : IExtractsSoftwareVersion
    {
        public uint ExtractSoftwareVersion(RxMessage rxMessage)
        {
            return 0;
        }

    };
}
