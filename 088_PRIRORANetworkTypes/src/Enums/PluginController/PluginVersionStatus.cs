/*
 * Possible version comparison outcomes; Unknown, value 0, is the default.
 */
namespace PRIRORA.NetworkTypes.Enums.PluginController
{
    public enum PluginVersionStatus
    {
        Unknown,
        InSync,
        PluginBehindCore,
        CoreBehindPlugin,
        ConflictingPluginVersions
    }
}
