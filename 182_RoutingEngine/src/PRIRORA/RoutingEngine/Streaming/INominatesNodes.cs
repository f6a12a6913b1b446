namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Denotes an implementing type nominates nodes.
    /// </summary>
    public interface INominatesNodes
    {
        /// <summary>
        /// Denotes a specified Node is nominated for the specified Path.
        /// </summary>
        /// <param name="dynamicStreamingNodes">Configurable streaming nodes to be considered for use.</param>
        /// <param name="path">Signal routing path.</param>
        /// <returns>Returns the result node, or null if the node cannot be nominated.</returns>
        DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, Path path);
    }
}
