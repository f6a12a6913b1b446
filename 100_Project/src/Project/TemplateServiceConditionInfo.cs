using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Restores the clients' data from a v1.0-1.1.3 zip data archive. This converts the v1.x data format into v5 .splitpack contents.
	/// </summary>
	class TemplateServiceConditionInfo : AddinHelperConditionInfo
	{
		/// <summary>
		/// Restores the data from a zip data archive.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="dataDirPath">v1.x restore data dir</param>
		/// <param name="proxyClients">List of proxy clients to restore</param>
		/// <param name="metadata">Metadata relating to the model and data</param>
		public TemplateServiceConditionInfo(WorkElement parent, string dataDirPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
			: base(parent, dataDirPath, proxyClients, metadata)
		{
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			// clear out any pesky v2 data
			LoadAllVersion1ClientData();

			//create the fake clients to map the data to: AudioServer, LocalFrontPanel                  
			DeployDeployment();

			//remove their v1 data files so they're not seen below as individually mappable
			ClearVersion1ClientFiles(ComponentType.LocalAudioServer.ToString() + "0");

			// Runs after DeployDeployment, so the v1 files have already been mapped onto the fake
			// clients before they are deleted.
			ClearVersion1ClientFiles(ComponentType.LocalFrontPanel.ToString() + "0");
		}

		/// <summary>
		/// Resets and repopulates the save request list.
		/// </summary>
		private void LoadAllVersion1ClientData()
		{
			wrapperSet.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

			// clear all v1 clients: we're going to rebuild them, and it's vital that we don't include the v2 ones in a v1 data build!
			Metadata.SavedClients.Clear();

			// add fake client details: we add the u3d paths on the fly instead.
			Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudioServer, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
			// Both fake clients are local with network index 1, which is the case ReduceAssembly
			// maps to the type name plus 0.
			Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalFrontPanel, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
		}

		/// <summary>
		/// Deletes the v1.x data files of a client.
		/// </summary>
		/// <param name="tag">Client data folder name</param>
		private void ClearVersion1ClientFiles(string tag)
		{
			wrapperSet.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", tag);
			// Deletes the files in the client folder one by one; the folder itself stays.
			foreach (var file in ToggleNode(Path.Combine(DataPath, tag)))
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Creates a legacy project item subclass data item.
		/// </summary>
		/// <param name="itemName">Name of the project item</param>
		/// <param name="itemFileName">Filename of the project item</param>
		/// <param name="clientTagName">Name of the client that will perform the restore</param>
		/// <returns>The item data</returns>
		protected override BinaryProjectItemData OpenAction(string itemName, string itemFileName, string clientTagName)
		{
			var stream = new MemoryStream();
			// Each v1 item is LZ4-compressed into memory with a 1 MiB block size, while the v2+
			// restorers read the item directly.
			var lzStream = new LZ4.LZ4Stream(stream, System.IO.Compression.CompressionMode.Compress, false, 1048576);
			return new LegacyProjectItemData(itemName, itemFileName, clientTagName) { MemStream = stream, CompressionStream = lzStream };
		}

		/// <summary>
		/// Generates the tag name for the fake v1.x components to which MergeTreeWalkerSingleClient restores.
		/// </summary>
		/// <param name="proxy">The fake proxy client details</param>
		/// <returns>The tag for a local remote, otherwise "dummy"</returns>
		protected override string ReduceAssembly(ProxyClientDetails proxy)
		{
			// Only local clients with network index 1, such as the two fake v1 clients, get a real
			// tag like "LocalAudioServer0"; every other client maps to "dummy".
			if (proxy.IsLocal && proxy.NetworkIndex == 1)
			{
				return string.Format("{0}{1}", proxy.Type.ToString(), 0);
			}

			return "dummy";
		}
	}
}
