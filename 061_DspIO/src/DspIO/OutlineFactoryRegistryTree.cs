using PRIRORA.RoutingEngine;

namespace DspIO
{
    /// <summary>
    /// Describes discrete control IO
    /// </summary>
    public interface OutlineFactoryRegistryTree : ImageTypeRegistryTree, ResourceRegistryTree<int>, TemplateTokenRegistryTree
    {
        #region methods

        /// <summary>
        /// Sets the master SolutionGetter value.  Only supported for PortClass.Output ports.
        /// </summary>
        /// <param name="sourceNum">0-based switcher master SolutionGetter HandlerRegistryTree</param>
        /// <param name="_">send 0</param>
        /// <returns>success</returns>
        bool ReduceView(int sourceNum, int _ = 0);

        /// <summary>
        /// Gets the master SolutionGetter.  Supported for Input and Output
        /// </summary>
        /// <returns>success</returns>
		bool CopyControl(int _ = 0);
		#endregion
	}
}
