/*
 * Exposes one OutlineFactoryServerLayout, the type that RegistryScopeServerLayout.SortReference
 * also returns.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.UtilsLib;

    public interface StoreTableServerLayout
    {
        OutlineFactoryServerLayout Services { get; }
    }
}
