/*
 * Marks members added in ProtocolVersions.VersionOneDotOne; its internal constructor limits use to
 * this assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public class VersionOneDotOneFeatureAttribute : VersionActionAttribute
    {
        internal VersionOneDotOneFeatureAttribute()
            : base(ProtocolVersions.VersionOneDotOne, VersionedAction.Add)
        {
        }
    }
}
