namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;

    /// <summary>
    /// Bare-minimum implementation of a query cache observer <see cref="T:RoutingEngine.ClientServices.ToolbarSettingsRegistryTree" />.
    /// </summary>
    internal abstract class ServerQueueRegistryTree : ToolbarSettingsRegistryTree
    {
        /// <summary>
        /// Initializes new base instance of <see cref="T:RoutingEngine.ClientServices.ServerQueueRegistryTree" />.
        /// </summary>
        protected ServerQueueRegistryTree()
            : base(null)
        {
        }

        /// <summary>
        /// Used by derived classes to notify
        /// observer of updates to query cache entries.
        /// </summary>
        /// <param name="updates">
        /// Updates of query cache entries.
        /// </param>
        /// <param name="session">
        ///Query cache context.
        /// </param>
        public override void AllocateNodeAndTestStream(IEnumerable<object> updates, AssistantHelperRegistryTree session)
        {
        }
    }
}
