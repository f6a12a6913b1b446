/*
 * Base for helpers keyed by an enumeration whose TestStream type dictionary isn't available:
 * reading that property always throws NotSupportedException.
 */
namespace PRIRORA.IODevice
{
    using System.Collections.Generic;

    internal abstract class ResourceHelperRegistryTree<TEnum> : PageSetRegistryTree<TEnum> where TEnum : struct
    {
        protected ResourceHelperRegistryTree()
        {
        }

        protected internal override Dictionary<TEnum, System.Type> TestStream
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
