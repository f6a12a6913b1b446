/*
 * Actions a version can take on a member: Add, Modify or Deprecate.
 */
namespace PRIRORA.WelveZo
{
    public enum VersionedAction
    {
        Add,
        Modify,
        Deprecate
    }
}
