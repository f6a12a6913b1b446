/*
 * Builds one lookup of snapshot loaders keyed by each loader's load mode, from all loaders that
 * MEF supplies when it creates this shared part. Lookups go by mode. A second loader for a mode
 * already present is rejected through an assertion, and the first one stays registered. Asking for
 * an unregistered mode also asserts and, if the assertion returns, gives null; Snapshotter turns
 * that null into an exception.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Snapshotting
{
    /// <summary>
    /// This is a singleton (in the sense that it is loaded as a singleton by MEF) object that contains all the SnapshotLoad instances that have been loaded by MEF.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SnapshotLoaderRegistry
    {
        /// <summary>
        /// MEF calls this private constructor once for the shared part, passing every exported
        /// SnapshotLoader.
        /// </summary>
        [ImportingConstructor]
        private SnapshotLoaderRegistry([ImportMany] IEnumerable<SnapshotLoader> snapshotLoaders)
        {
            _registry = new Dictionary<SnapshotLoadMode, SnapshotLoader>();
            foreach (var loader in snapshotLoaders)
            {
                AddLoader(loader.LoadMode, loader);
            }
        }

        private void AddLoader(SnapshotLoadMode loadMode, SnapshotLoader loader)
        {
            if (_registry.ContainsKey(loadMode))
            {
                // The assertion is the only reaction to a duplicate; the existing entry is not
                // replaced.
                PriroraAssert.Assert(false, $"{nameof(SnapshotLoaderRegistry)} already has a loader for mode {loadMode}");
            }
            else
            {
                _registry[loadMode] = loader;
            }
        }

        public SnapshotLoader GetSnapshotLoader(SnapshotLoadMode loadMode)
        {
            SnapshotLoader returnValue;
            if (_registry.TryGetValue(loadMode, out returnValue))
            {
                return returnValue;
            }
            PriroraAssert.Assert(false, $"No {nameof(SnapshotLoader)} found for load mode {loadMode}");
            return null;
        }

        /// <summary>
        /// This is the dictionary's live value collection, so it reflects the registry as it is
        /// when enumerated.
        /// </summary>
        public IEnumerable<SnapshotLoader> GetAllSnapshotLoaders()
        {
            return _registry.Values;
        }

        private readonly Dictionary<SnapshotLoadMode, SnapshotLoader> _registry;
    }

}
