/*
 * Marks members added in ProtocolVersions.VersionOne; its internal constructor limits use to this
 * assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public class VersionOneFeatureAttribute : VersionActionAttribute
    {
        internal VersionOneFeatureAttribute()
            : base(ProtocolVersions.VersionOne, VersionedAction.Add)
        {
        }
    }
}
