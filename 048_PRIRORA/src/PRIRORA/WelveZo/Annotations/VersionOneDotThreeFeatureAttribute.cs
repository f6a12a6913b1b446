/*
 * Marks members added in ProtocolVersions.VersionOneDotThree; its internal constructor limits use
 * to this assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public class VersionOneDotThreeFeatureAttribute : VersionActionAttribute
    {
        internal VersionOneDotThreeFeatureAttribute()
            : base(ProtocolVersions.VersionOneDotThree, VersionedAction.Add)
        {
        }
    }
}
