/*
 * Exposes this object's MasterLevelGroupLockout through a read-only property.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface IHasMasterLevelGroupLockout
    {
        MasterLevelGroupLockout MasterLevelGroupLockout { get; }
    }
}
