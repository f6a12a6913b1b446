using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.IO
{
    /// <summary>
    /// An interface used to abstract the building of version data
    /// </summary>
    public interface IBuildsFirmwareVersionData
    {
        /// <summary>
        /// Builds rom 023 version data.
        /// </summary>
        VersionData Get023VersionData(VersionedComponentInfo info, int cardNum);


        /// <summary>
        /// Builds rom 053 version data.
        /// </summary>
        VersionData Get053VersionData(VersionedComponentInfo info, int cardNum);

        /// <summary>
        /// Builds rom 041 version data.
        /// </summary>
        VersionData Get041VersionData(VersionedComponentInfo info);
    }
}
