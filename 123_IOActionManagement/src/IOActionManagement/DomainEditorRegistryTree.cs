/*
 * Process-wide singleton registry of MidiOutputAction entries, created lazily on the first read of
 * ProcessNetwork through a private factory, so no other code can construct a second instance.
 */
#region

using System;
using PRIRORA.TalbeVik.OutputActionLib;

#endregion

namespace IOActionManagement
{
    /// <summary>
    ///     Singleton to distributing midi signals.
    /// </summary>
    internal class DomainEditorRegistryTree : AssemblyOptionsRegistryTree<MidiOutputAction>
    {
        #region singleton

        /// <summary>
        /// Lazy&lt;T&gt; built from a delegate uses the thread-safe execution-and-publication mode,
        /// so concurrent first reads still produce one instance.
        /// </summary>
        private static readonly Lazy<DomainEditorRegistryTree> instance;
        private static Func<DomainEditorRegistryTree> factory;

        private DomainEditorRegistryTree()
        {
        }

        static DomainEditorRegistryTree()
        {
            // The field has no initializer and is private, so here it is still null and gets the
            // default factory.
            if (factory == null)
                factory = CreateInstance;
            instance = new Lazy<DomainEditorRegistryTree>(factory);
        }

        /// <summary>
        ///     Gets the singleton instance.
        /// </summary>
        public static DomainEditorRegistryTree ProcessNetwork => instance.Value;

        private static DomainEditorRegistryTree CreateInstance()
        {
            return new DomainEditorRegistryTree();
        }

        #endregion
    }
}
