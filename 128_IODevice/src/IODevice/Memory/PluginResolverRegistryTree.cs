#region Using Directives

using System;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Placeholder logical device for devices without specific drivers
    /// </summary>
    internal abstract class PluginResolverRegistryTree : BuilderContextRegistryTree
    {
        public abstract override ushort TestOptions { get; }

        /// <summary>
        /// No hardware context and register 0, so writable-memory checks are always false for these
        /// devices.
        /// </summary>
        protected PluginResolverRegistryTree()
            : base(null, 0)
        {
        }

        /// <summary>
        /// Physically test the device
        /// </summary>
        public override ushort CloneCommand(PageDictionaryRegistryTree configuration, UInt32 enableOverride)
        {
            // Nothing to do
            return (ushort)DialogManagerRegistryTree.captionListAndcancelInitialized;
        }
    }
}
