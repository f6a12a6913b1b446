/*
 * Direction passed to memento UpgradeDowngrade: upgrade or downgrade.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum UpgradeDowngrade
    {
        Upgrade,
        Downgrade
    }
}
