/*
 * Exposes one read-only flag, AutoNullToCancelMasterChanges, for slave-side use.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface ICanRequestAutoNullAsSlave
    {
        bool AutoNullToCancelMasterChanges { get; }
    }
}
