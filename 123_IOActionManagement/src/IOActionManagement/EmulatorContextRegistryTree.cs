/*
 * Process-wide singleton holding the MidiInputAction entries; IconDictionaryRegistryTree reaches
 * it through ProcessNetwork for every MIDI lookup, add and edit. The single instance is created
 * lazily on first access through a private factory.
 */
#region

using System;
using PRIRORA.TalbeVik.InputActionLib;

#endregion

namespace IOActionManagement
{
    /// <summary>
    ///     Singleton holding the midi input actions.
    /// </summary>
    internal sealed class EmulatorContextRegistryTree : PluginTypeRegistryTree<MidiInputAction>
    {
        #region singleton

        /// <summary>
        /// Lazy&lt;T&gt; with a delegate defaults to thread-safe initialization, so concurrent
        /// first callers all receive the same instance.
        /// </summary>
        private static readonly Lazy<EmulatorContextRegistryTree> instance;
        private static Func<EmulatorContextRegistryTree>          factory;

        private EmulatorContextRegistryTree()
        {
            // no code needed
        }

        static EmulatorContextRegistryTree()
        {
            // The private field has no initializer, so this branch always installs CreateInstance.
            if (factory == null)
                factory = CreateInstance;
            instance = new Lazy<EmulatorContextRegistryTree>(factory);
        }

        /// <summary>
        ///     Gets the singleton instance.
        /// </summary>
        public static EmulatorContextRegistryTree ProcessNetwork => instance.Value;

        private static EmulatorContextRegistryTree CreateInstance()
        {
            return new EmulatorContextRegistryTree();
        }

        #endregion
    }
}
