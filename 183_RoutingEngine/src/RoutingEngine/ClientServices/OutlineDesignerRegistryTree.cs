namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Bare-minimum implementation of a query cache observer <see cref="T:RoutingEngine.ClientServices.ToolbarSettingsRegistryTree" /> that will automatically
    /// operate on the queues within the session.
    /// </summary>
    /// <typeparam name="T">
    /// Type of updates is processed by derived implementation.
    /// </typeparam>
    internal abstract class OutlineDesignerRegistryTree<T> : PageInfoRegistryTree<T>
    {
        /// <summary>
        /// Initializes new base instance of <see cref="T:RoutingEngine.ClientServices.OutlineDesignerRegistryTree`1" />.
        /// </summary>
        protected OutlineDesignerRegistryTree()
            : base(null)
        {
        }

        /// <summary>
        /// Left empty, so a derived type that does not override it ignores its batches; the null
        /// passed to the base constructor means it gets no trace source.
        /// </summary>
        protected override void FormatQueueAndTestStream(T[] updates, AssistantHelperRegistryTree session)
        {
        }
    }
}
