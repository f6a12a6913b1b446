using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Restores data from a v2 to v4 style data archive.
	/// </summary>
	class FileTableConditionInfo : AddinHelperConditionInfo
	{
		/// <summary>
		/// Restores the data from the data archive.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="dataDirPath">Restore data dir</param>
		/// <param name="proxyClients">List of proxy clients to restore</param>
		/// <param name="metadata">Metadata relating to the model and data</param>
		public FileTableConditionInfo(WorkElement parent, string dataDirPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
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
			DeployDeployment();

			// ought to be the last thing we do in any version
			DeleteLegacyDirectoryNames();   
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
			// Unlike the v1 restorer, items are loaded as they are, with no compression stream.
			return new LoadableBinaryItemData(itemName, itemFileName, clientTagName);
		}

		/// <summary>
		/// Generates the tag name for the proxy client based on the uText client side tag name.
		/// </summary>
		/// <param name="proxy">The proxy client details</param>
		/// <returns>The client type followed by its index, 0 for local remotes</returns>
		protected override string ReduceAssembly(ProxyClientDetails proxy)
		{
			// all local remotes map to index 0
			uint idx = proxy.IsLocal ? 0 : proxy.NetworkIndex;
			// A remote at network index 16 maps to its type name followed by 16; any local client
			// maps to its type name followed by 0.
			return string.Format("{0}{1}", proxy.Type.ToString(), idx);
		}

		/// <summary>
		/// Deletes the legacy client directories, as the proxy clients save under new directory names.
		/// </summary>
		private void DeleteLegacyDirectoryNames()
		{
			// Any failure is logged and swallowed, so a leftover legacy folder never fails a
			// restore that has already been deployed.
			try
			{
				foreach (var tag in this.ProxyClients)
				{
					// Uses the same naming rule as the restore mapping, so exactly the folders the
					// restore read from are removed.
					string legacyClientDir = ReduceAssembly(tag.Details);
					string legacyClientPath = Path.Combine(this.DataPath, legacyClientDir);
					if (Directory.Exists(legacyClientPath))
					{
						wrapperSet.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", legacyClientPath);
						Directory.Delete(legacyClientPath, recursive: true);
					}
				}
			}
			catch (Exception e)
			{
				wrapperSet.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", e);
			}
		}
	}
}
