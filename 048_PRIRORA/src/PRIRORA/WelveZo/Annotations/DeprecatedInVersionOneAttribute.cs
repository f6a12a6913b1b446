/*
 * Marks members deprecated in ProtocolVersions.VersionOne; its internal constructor limits use to
 * this assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public sealed class DeprecatedInVersionOneAttribute : VersionActionAttribute
    {
        internal DeprecatedInVersionOneAttribute()
            : base(ProtocolVersions.VersionOne, VersionedAction.Deprecate)
        {
        }
    }
}
