namespace IODevice
{
    using Utils;

    public interface StoreTableServerLayout
    {
        /// <summary>
        /// Exposes an OutlineFactoryServerLayout, the same type as
        /// RegistryScopeServerLayout.SortReference.
        /// </summary>
        OutlineFactoryServerLayout Services { get; }
    }
}
