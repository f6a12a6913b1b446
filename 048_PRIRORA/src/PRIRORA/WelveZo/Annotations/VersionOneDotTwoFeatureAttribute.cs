/*
 * Marks members added in ProtocolVersions.VersionOneDotTwo; its internal constructor limits use to
 * this assembly.
 */
namespace PRIRORA.WelveZo.Annotations
{
    public class VersionOneDotTwoFeatureAttribute : VersionActionAttribute
    {
        internal VersionOneDotTwoFeatureAttribute()
            : base(ProtocolVersions.VersionOneDotTwo, VersionedAction.Add)
        {
        }
    }
}
