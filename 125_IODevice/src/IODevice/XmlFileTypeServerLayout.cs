/*
 * Fixes the native type to ushort and leaves the formatted value type open.
 */
namespace PRIRORA.IODevice {
    public abstract class XmlFileTypeServerLayout<TValue> : TeltanexTokenServerLayout<ushort, TValue> {
        protected internal XmlFileTypeServerLayout(ReferenceSerializerServerLayout host) : base(host) { }
    }
}
