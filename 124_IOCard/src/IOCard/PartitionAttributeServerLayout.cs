using PRIRORA.SolraLor.Domains;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

        public interface PartitionAttributeServerLayout
        : ReferenceServiceServerLayout.FileOptionsServerLayout
    {
        #region Methods

        /// <summary>
        /// Cards hosted by this domain.
        /// </summary>
        TextFileTokenServerLayout[] HostedIOCards { get; }

        DeploymentResolverServerLayout NavigateCommand { get; }

        ConditionCollectionServerLayout AttentionClearAll { get; }

        /// <summary>
        /// Both methods return one name parameter per I/O in ios for the given card.
        /// </summary>
        ComponentTreeServerLayout[] CloneActivity(TextFileTokenServerLayout card,
                                               IEnumerable<Io> ios);

        ComponentTreeServerLayout[] SortDevice(TextFileTokenServerLayout card,
                                            IEnumerable<Io> ios);

        #endregion
    }
// ReSharper restore InconsistentNaming
}
