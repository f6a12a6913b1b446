using PRIRORA.SolraLor.Validation;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The process's shared SolraLor core components.
    /// </summary>
    public static class CoreComponentsImporter
    {
        private static readonly SnapshotValidator snapshotValidator = new SnapshotValidator();

        /// <summary>
        /// The validator the domains of snapshots are checked by.
        /// </summary>
        public static SnapshotValidator SnapshotValidator
        {
            get { return snapshotValidator; }
        }
    }
}
