/*
 * Two-value enumeration: ClientTableServerLayout packs for the first value and unpacks for the
 * other.
 */
namespace Project
{
    public enum DomainDesignerServerLayout
    {
        nextPropStore,
        syncObjectCache,
    }
}
