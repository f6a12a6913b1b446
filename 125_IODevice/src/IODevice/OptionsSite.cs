/*
 * Fixes the native device value type to ushort for parameters of any value type.
 */
namespace PRIRORA.IODevice
{
    public abstract class OptionsSite<TValue> : DiskScope<ushort, TValue>
    {
        protected internal OptionsSite(EmulatorQueue host) : base(host)
        {}
    }
}
