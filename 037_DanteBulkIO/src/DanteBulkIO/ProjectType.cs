using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DanteBulkIO
{
    /// <summary>
    /// Holds no resources of its own; Dispose does nothing and does not dispose the domain
    /// provider, which stays owned by whoever created it.
    /// </summary>
    internal sealed class ProjectType : ICoupledDomainListProvider, IDisposable
    {
        private readonly MadiPortNetDomains _MadiDomainProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectType"/> class.
        /// </summary>
        /// <param name="MadiDomainProvider">The Madi port net domain provider to use.</param>
        public ProjectType(MadiPortNetDomains MadiDomainProvider)
        {
            _MadiDomainProvider = MadiDomainProvider;
        }

        #region ICoupledDomainListProvider Interface Implementation

        /// <summary>
        /// Gets the sub host used for DANTE expansion cards.
        /// </summary>
        public SubHost MasterHost
        {
            get
            {
                // Looked up on every access rather than cached, so callers always get whatever the
                // shared lookup currently holds for the Dante card.
                return SubHostLookup.Instance.GetSubHost(SubHostID.DANTESecondaryCustomCard);
            }
        }

        /// <summary>
        /// Gets the domains for inputs into recording devices.
        /// </summary>
        public IEnumerable<Domain> InputDomains
        {
            get
            {
                // Passed straight through without copying, so callers see the provider's sequence
                // and any deferred evaluation it carries.
                return _MadiDomainProvider.NumberedInputDomains;
            }
        }

        /// <summary>
        /// Gets the domains for outputs from playback devices.
        /// </summary>
        public IEnumerable<Domain> OutputDomains
        {
            get
            {
                return _MadiDomainProvider.NumberedOutputDomains;
            }
        }

        #endregion ICoupledDomainListProvider Interface Implementation

        /// <summary>
        /// Releases resources held by this provider; there are none.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
