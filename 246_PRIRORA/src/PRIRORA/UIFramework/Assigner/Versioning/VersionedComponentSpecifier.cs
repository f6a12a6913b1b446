using System.Data;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// Names one component version, as the row of an updater's <see cref="VersionDataTable"/> that
    /// shows it; the table gives the row's component and version data.
    /// </summary>
    public sealed class VersionedComponentSpecifier
    {
        public VersionedComponentSpecifier(DataRow row)
        {
            Row = row;
        }

        /// <summary>
        /// The table row of the component version.
        /// </summary>
        public DataRow Row { get; }
    }
}
