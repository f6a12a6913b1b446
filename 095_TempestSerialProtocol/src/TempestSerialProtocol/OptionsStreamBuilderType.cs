/*
 * Abstract base that satisfies IExtractsSoftwareVersion by reporting version zero for any received
 * message.
 */
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace TempestSerialProtocol
{
    internal abstract class OptionsStreamBuilderType : IExtractsSoftwareVersion
    {
        protected OptionsStreamBuilderType()
        {

        }

        public uint ExtractSoftwareVersion(RxMessage rxMessage)
        {
            // The message is never read, so even null yields zero.
            return 0;
        }
    }
}
