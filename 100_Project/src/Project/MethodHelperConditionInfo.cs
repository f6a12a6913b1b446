using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Restores the current attempted Post4X data archive. Data archives are gathered together in groups, where a group is defined as all v5+v4 1:1 remotes, SCC remote,
	/// and a cluster of 1:n remotes stemming from one uText client/worker definition.
	/// </summary>
	class MethodHelperConditionInfo : AddinHelperConditionInfo
	{
		/// <summary>
		/// Restores the data from a zip data archive.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="dataDirPath">v5.x restore data dir</param>
		/// <param name="proxyClients">List of proxy clients to restore</param>
		/// <param name="metadata">Metadata relating to the model and data</param>
		public MethodHelperConditionInfo(WorkElement parent, string dataDirPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
			: base(parent, dataDirPath, proxyClients, metadata)
		{
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			//create the proxy clients that match those that the restore modules expect: eg LocalSccMain0, RemoteDmp16x258, etc
			//done here rather than in the parent as it's only relevant for this kind of data archive
			//groups of proxy clients - all local remote proxies and all singular remotes - are created here
			DeployDeployment();
		}

		/// <summary>
		/// Creates a legacy project item data object.
		/// </summary>
		/// <param name="itemName">Name of the project item</param>
		/// <param name="itemFileName">Filename of the project item</param>
		/// <param name="clientTagName">Name of the client that will perform the restore</param>
		/// <returns>The item data</returns>
		protected override BinaryProjectItemData OpenAction(string itemName, string itemFileName, string clientTagName)
		{
			// Items are loaded as they are, the same as for v2 to v4 archives.
			return new LoadableBinaryItemData(itemName, itemFileName, clientTagName);
		}

		/// <summary>
		/// Generates the tag name for the proxy client based on the showfile client and uText client side tag name.
		/// </summary>
		/// <param name="proxy">The proxy client details</param>
		/// <returns>The proxy client's tag name</returns>
		protected override string ReduceAssembly(ProxyClientDetails proxy)
		{
			//always and only match zip data to the proxy client's tag name
			return proxy.TagName;
		}
	}
}
