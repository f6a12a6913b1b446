using System;

namespace Project
{
    /// <summary>
    /// Container class for use with events that fire when a server command state changes.
    /// </summary>
    public class OutlineTreeRegistryTree : EventArgs
    {
        /// <summary>
        /// Wraps a command state value so it can be passed in an event.
        /// </summary>
        public OutlineTreeRegistryTree(AssemblyHelperRegistryTree  data)
        {
            State = data;
        }

        /// <summary>
        /// State of server command.
        /// </summary>
        public AssemblyHelperRegistryTree State { get; private set; }
    }
}
