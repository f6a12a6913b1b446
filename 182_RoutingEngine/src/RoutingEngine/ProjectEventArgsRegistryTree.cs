/*
 * Abstract base on TeltanexFactoryRegistryTree that leaves SortForm to derived types and adds five
 * properties whose getters throw NotSupportedException.
 */
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    abstract class ProjectEventArgsRegistryTree : TeltanexFactoryRegistryTree
	{
		public abstract PluginProviderRegistryTree SortForm { get; }

		protected ProjectEventArgsRegistryTree() {}

		/// <summary>
		/// These getters are not virtual, so derived types cannot replace the throwing behaviour
		/// through overriding.
		/// </summary>
		public SeverityTraceSource urlList
		{ get { throw new System.NotSupportedException(); } }

		public MethodSiteRegistryTree QuoteOptions
		{ get { throw new System.NotSupportedException(); } }

		public NetManager NavigateSolution
		{ get { throw new System.NotSupportedException(); } }

		public MenuDictionaryRegistryTree SplitStore
		{ get { throw new System.NotSupportedException(); } }

		public StreamRegistryTree DisconnectDialog
		{ get { throw new System.NotSupportedException(); } }
	}
}
