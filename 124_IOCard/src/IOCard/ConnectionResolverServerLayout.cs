/*
 * Converts between a raw ushort word and a bool. On read, zero means true and any other value
 * means false; on write, true becomes 0 and false becomes 1. Both conversions always report
 * success.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.Severity;

    internal abstract class ConnectionResolverServerLayout : ConfigScopeServerLayout
    {
        protected ConnectionResolverServerLayout(IODevice.ReferenceSerializerServerLayout nextPropStore) : base(nextPropStore)
        {
        }

        public override bool AttachPane(ushort nextPropStore, out bool syncObjectCache)
        {
            syncObjectCache = nextPropStore == 0;
            return true;
        }

        public override bool TestVector(bool nextPropStore, out ushort syncObjectCache)
        {
            syncObjectCache = (ushort) (nextPropStore ? 0 : 1);
            return true;
        }
    }
}
