using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace RehearseMode
{
    #region Interfaces

    public interface PartitionHelperRegistryTree : IDisposable
    {
        /// <summary>
        /// Gets the SubHost.
        /// </summary>
        SubHost PrintControl { get; }

        /// <summary>
        /// Gets a collection of domains.
        /// </summary>
        IEnumerable<Domain> DisableMemory { get; }

        /// <summary>
        /// Second set of domains, kept apart from DisableMemory; IDisposable on this interface
        /// means implementers may hold resources to release.
        /// </summary>
        IEnumerable<Domain> ResolveForm { get; }
    }

    public interface TemplateEditorRegistryTree
    {
        /// <summary>
        /// Raised when a regularity's data changes.
        /// </summary>
        event EventHandler<OutlineResolverRegistryTree> parentVersion;

        /// <summary>
        /// Gets list of supported regularity's.
        /// </summary>
        IEnumerable<AssignerRegularity> QuoteOptions { get; }

        /// <summary>
        /// Gets SubHost for given Regularity.
        /// </summary>
        /// <param name="urlList">Regularity to get SubHost for.</param>
        /// <returns>Found SubHost.</returns>
        SubHost InsertPane(AssignerRegularity urlList);

        /// <summary>
        /// Gets list of Regulars we know for given Regularity.
        /// </summary>
        /// <param name="urlList">Regularity to get Regulars for.</param>
        /// <returns>List of Regular.</returns>
        IEnumerable<int> LoadControl(AssignerRegularity urlList);
    }

    public interface IconContextRegistryTree
    {
        /// <summary>
        /// Only a flag is exposed; its meaning is set by implementers.
        /// </summary>
        bool SortForm { get; }
    }

    #endregion
}
