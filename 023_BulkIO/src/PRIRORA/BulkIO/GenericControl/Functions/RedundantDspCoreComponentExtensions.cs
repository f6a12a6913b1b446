using System;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Useful functionality provided to objects that implement the <see cref="IRedundantDspCoreComponent"/>.
    /// </summary>
    public static class RedundantDspCoreComponentExtensions
    {
        /// <summary>
        /// Create a prefix for <see cref="FunctionId"/> to work around
        /// generic function ids only being unique at the generic function assembly level; we need to be able to have two of the same generic functions for the two DSP cores.
        /// </summary>
        public static string BuildFunctionNamePrefix(this IRedundantDspCoreComponent redundantDspCoreComponent)
        {
            // Without redundant DSP support the prefix is empty, so ids match the single-core
            // names.
            if (!Options.Options.SupportsRedundantDsp)
            {
                return string.Empty;
            }

            switch (redundantDspCoreComponent.DspCoreRedundancyRank)
            {
                case NetworkTypes.Redundancy.RedundancyRank.Main:
                    return "MainDspCore.";
                case NetworkTypes.Redundancy.RedundancyRank.Backup:
                    return "BackupDspCore.";
                default:
                    // Any rank other than Main or Backup has no prefix and is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
