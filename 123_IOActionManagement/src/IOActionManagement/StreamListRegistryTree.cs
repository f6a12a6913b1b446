using System;
using PRIRORA;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary> Implements a fixed-length collection of input action trees. </summary>
    /// <remarks>Tree indexes are fixed. This collection is thread-safe.</remarks>
    public sealed class StreamListRegistryTree : ServerTokenRegistryTree<InputAction, PartitionProviderRegistryTree, InputActionEventArgs>
    {
        /// <summary>
        /// The fire handler is stored and later given to every tree created by this collection.
        /// </summary>
        public StreamListRegistryTree(int treeCount, InputAction.FireHandler fireHandler)
            : base(treeCount)
        {
            InputActionFireHandler = fireHandler;
        }

        /// <summary> Determines whether an action at specified index exists. </summary>
        /// <param name="actionIndex">The index of the action to check.</param>
        /// <returns>
        /// True if action at specified index exists; otherwise false.
        /// </returns>
        public bool AllocateCommand(int actionIndex)
        {
            PartitionProviderRegistryTree manager = ResolveDockingPane(actionIndex);

            // A slot with no tree reports false rather than throwing.
            return manager != null ? manager.SplitStore : false;
        }

        /// <summary> Gets action tree at specified index. </summary>
        /// <param name="actionIndex">The index of action tree.</param>
        /// <returns>The action that is registered at specified index; or null if no action is
        /// registered.</returns>
        public RoutingEngine.ProcessDesignerRegistryTree PublishDockingPane(int actionIndex)
        {
            PartitionProviderRegistryTree manager = ResolveDockingPane(actionIndex);
            if (manager == null)
                return null;

            return manager.RebuildImage;
        }

        public InputAction.FireHandler InputActionFireHandler { get; private set; }

        /// <summary> Creates a tree manager for the action at specified index. </summary>
        /// <param name="actionIndex">The index at which action will be set.</param>
        /// <param name="settings">The settings to use when creating an action.</param>
        protected override PartitionProviderRegistryTree DisconnectDialog(int actionIndex, InputActionEventArgs settings)
        {
            // The handler is read into a local once, so a concurrent Dispose that clears it cannot
            // cause a null to be passed on.
            InputAction.FireHandler fireHandler = InputActionFireHandler;
            // After disposal no new trees are created; the null returned here makes ExtractBuilder
            // throw NotSupportedException.
            if (fireHandler == null)
                return null;

            if (settings is GpioInputActionEventArgs)
                return new DriveEventArgsRegistryTree(actionIndex, fireHandler);

            if (settings is MidiInputActionEventArgs)
                return new FileTreeRegistryTree(actionIndex, fireHandler);

            // Event trees take no index, unlike the GPIO and MIDI trees.
            if (settings is EventInputActionEventArgs)
                return new EditorCollectionRegistryTree(fireHandler);

            throw new NotSupportedException("Unknown input action settings type");        }

        /// <summary> Frees the resources, used by this object. </summary>
        protected override void SortForm(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The handler is cleared first, so any ExtractBuilder running during base
                    // cleanup cannot create new trees.
                    InputActionFireHandler = null;
                }
            }
            finally
            {
                // The finally block makes sure base cleanup runs even if clearing the handler
                // throws.
                base.SortForm(disposing);
            }
        }
    }
}
