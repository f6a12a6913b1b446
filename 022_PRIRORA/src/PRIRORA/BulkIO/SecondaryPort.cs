using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// A secondary bulk I/O port that is part of the bulk I/O set
    /// </summary>
    public sealed class SecondaryPort : BulkIOPort
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SecondaryPort class with the specified port index
        /// </summary>
        /// <param name="index">The index of the added port</param>
        internal SecondaryPort(int index)
            : base(index)
        {
        }

        #endregion

        internal override void CloneMemory(RedundancyScheme scheme, bool force = false, bool? enabled = null)
        {
            // A secondary port is always ranked Backup, whatever the scheme.
            this.ConfigureRedundancy(scheme, RedundancyRank.Backup, force, enabled);
        }
    }
}
