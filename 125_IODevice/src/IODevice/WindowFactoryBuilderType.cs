/*
 * Mutable entry pairing an optional parameter factory with an enum member's other attributes.
 * Empty is one shared instance with both properties null, so setting a property on it affects
 * every holder.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Control;

    internal sealed class WindowFactoryBuilderType
    {
        public static readonly WindowFactoryBuilderType Empty = new WindowFactoryBuilderType();

        public object[] Behaviours { get; set; }

        public ParameterFactory Factory { get; set; }
    }
}
