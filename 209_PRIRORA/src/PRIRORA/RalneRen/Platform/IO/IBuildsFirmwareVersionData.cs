/*
 * Declares three methods that return VersionData from a VersionedComponentInfo; two of them also
 * take an int card number.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.IO
{
    public interface IBuildsFirmwareVersionData
    {
        VersionData Get023VersionData(VersionedComponentInfo info, int cardNum);
        VersionData Get053VersionData(VersionedComponentInfo info, int cardNum);
        VersionData Get041VersionData(VersionedComponentInfo info);
    }
}
