/*
 * Produces the save metadata. It first merges the given client details with the clients now
 * running and with those listed in metadata already in the temp directory. It then builds a
 * version 5.0 ProjectMetadata and a legacy ProjectInfo. Both go into OutputData, which the parent
 * passes to the writer, and into FeedbackData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using PRIRORA.UnitPluginLib;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// This Work Element creates the project metadata for a save, listing every client
	/// whose data is stored in the save (<see cref="ProjectMetadata.SavedClients" />).
	/// </summary>
	internal class PluginInvokerActivityQueue : WorkElement
	{
		private readonly string _fullyQualifiedZipPath;

		/// <summary>
		/// Create a <see cref="PluginInvokerActivityQueue" />.
		/// </summary>
		public PluginInvokerActivityQueue (WorkElement parent,
		                                   string comment,
		                                   string fullyQualifiedZipPath,
		                                   List<ProxyClientDetails> clients)
			: base (parent, comment)
		{
			// Holds whatever path the caller passes, and it becomes FullPathOnDisk in both
			// metadata records. The shown caller passes the project temp directory.
			_fullyQualifiedZipPath = fullyQualifiedZipPath;
			ClientsToSave = clients;
		}

		public List<ProxyClientDetails> ClientsToSave { get; private set; }

		public ProjectMetadata CreatedMetadata { get; private set; }

		protected override void DoTheWork()
		{
			// Merging runs first so that SavedClients lists the full set of clients.
			MergeClientsToSave ();
			CreateMetadata(_fullyQualifiedZipPath);
		}

		private void CreateMetadata(string fullPathOnDisk)
		{
			// Model and sample rate are read when the work runs, not when the element is built.
			var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			var currentSampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

			CreatedMetadata = new ProjectMetadata(model, currentSampleRate)
			{
				MajorVersion = 5, MinorVersion = 0,
				FullPathOnDisk = fullPathOnDisk,
				SavedClients = ClientsToSave,
				LastSavedTime = DateTime.Now,
				SystemSoftwareVersionsStr = ProcessUtil.ExecutableFileVersion
			};

			XmlMetadataWrapper xmlMetaData = new XmlMetadataWrapper() { Metadata = CreatedMetadata };
			LegacyProjectMetadataWrapper legacyMetaData =
				new LegacyProjectMetadataWrapper() { Metadata = new ProjectInfo(fullPathOnDisk) };

			OutputData.Add(xmlMetaData);
			OutputData.Add(legacyMetaData);
			FeedbackData.Add(xmlMetaData);
			FeedbackData.Add(legacyMetaData);
		}

		/// <summary>
		/// compile the clients to save together with what is on the disk (or already saved).
		/// </summary>
		private void MergeClientsToSave()
		{
			// Entries are matched by TagName and the first one found is kept. With given A,
			// running A and B, and disk B and C, the list ends as given A, running B and disk C.
			foreach (
				var runningClient in Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata())
			{
				if (!ClientsToSave.Exists (client => client.TagName == runningClient.TagName))
				{
					ClientsToSave.Add(runningClient);
				}
			}

			// Without metadata in the temp directory, only the running clients are merged in.
			if (MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir))
			{
				foreach (
					var diskClient in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients)
				{
					if (!ClientsToSave.Exists (client => client.TagName == diskClient.TagName))
					{
						ClientsToSave.Add(diskClient);
					}
				}
			}
		}
	}
}
