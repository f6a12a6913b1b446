/*
 * Finds a path in the path store and asks PathLinker, once per processing section, for the paths
 * linked to it. Whether nested links are followed recursively comes from an option read when the
 * finder is built. The results are deduplicated as RegularAndRegularity pairs and, by default,
 * placed after the queried path.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    ///     Wraps around a static global PathLinker to retrieve a list of the paths linked for a given path.
    /// </summary>
    public class PresetsLinkedPathsFinder : IFindsLinkedPaths
    {
        public PresetsLinkedPathsFinder(IStoresPaths store)
        {
            m_pathStore = store;
            // The option is copied into a field here, so later changes to it do not affect this
            // instance.
            m_recursivelyCheckNestedLinks = Options.Options.AppliesLinksRecursively;
        }

        public IReadOnlyList<RegularAndRegularity> GetLinkedPaths(
            RegularAndRegularity path,
            IReadOnlyList<ProcessingSection> processingSections,
            bool returnConcatenatedList = true,
            int? inputOriginId = null)
        {
            var thisPath = m_pathStore.FindPath(path.Regularity, path.Regular);
            var linked = new List<Path>();
            foreach (var section in processingSections)
                linked.AddRange(PathLinker.GetAllLinkedPaths(
                    inputOriginId,
                    thisPath,
                    true,
                    m_recursivelyCheckNestedLinks,
                    section));

            var linkedRegularAndRegularityList = linked
                .Select(p => new RegularAndRegularity(p.Regularity, p.Regular)).Distinct();

            // With returnConcatenatedList false, only linked paths are returned. An empty section
            // list then yields an empty list, or just the queried path with the default true.
            return returnConcatenatedList
                ? new List<RegularAndRegularity> {path}.Concat(linkedRegularAndRegularityList).ToList()
                : linkedRegularAndRegularityList.ToList();
        }

        private readonly bool m_recursivelyCheckNestedLinks;

        private readonly IStoresPaths m_pathStore;
    }
}
