using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Adds no behaviour of its own except that both explicitly implemented interface members below
    /// throw, so calls through the interface fail at run time.
    /// </summary>
    internal abstract class DeploymentCollectionRegistryTree : TextFileTreeRegistryTree
    {
        protected DeploymentCollectionRegistryTree()
            : base()
        {
        }

        /// <summary>
        /// This behaviour is not supported.
        /// </summary>
        HostID TextFileTreeRegistryTree.LocalHostId
        {
            get
            {
                // Only reachable through the interface, since the member is implemented
                // explicitly.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The sample rate status is not supported.
        /// </summary>
        PathTreeRegistryTree TextFileTreeRegistryTree.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
