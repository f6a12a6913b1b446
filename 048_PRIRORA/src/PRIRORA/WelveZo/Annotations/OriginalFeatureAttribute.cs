/*
 * Marks members added in ProtocolVersions.InitialVersion; its internal constructor limits use to
 * this assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public class OriginalFeatureAttribute : VersionActionAttribute
    {
        internal OriginalFeatureAttribute()
            : base(ProtocolVersions.InitialVersion, VersionedAction.Add)
        {
        }
    }
}
