/*
 * Saves one proxy client. It first asks the client for item statuses and sorts each item into a
 * normal save, a full save or a temp-file deletion. It then runs one sequence of work elements
 * between save-start and save-end callbacks, with the client stopped before the saves and started
 * after them. Binary project item data returned by any element is gathered into this element's
 * OutputData, from where the Teltanex base forwards it to the file-system save. Temp-file
 * deletions happen while the list is being built, so they occur before any element in it runs.
 */
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
	internal class PathConverterMemoryResolver : WorkElement
	{
		private readonly ProxyClient client;

		/// <summary>
		/// Data, Metadata or Full; it chooses the status query mode, the sorting rules and the mode
		/// of normal save requests.
		/// </summary>
		private readonly SaveRequestDataMode dataMode;

		private readonly string tempDir;

		private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();

		private readonly List<ProjectItemStatusData> itemsToSaveFully = new List<ProjectItemStatusData>();

		private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();

		private readonly List<WorkElement> workElements = new List<WorkElement>();

		private IEnumerable<ProjectItemStatusData> itemStatuses;

		public PathConverterMemoryResolver(WorkElement parent, string text, ProxyClient data, SaveRequestDataMode mode)
			: base(parent, text)
		{
			client = data;
			dataMode = mode;
			tempDir = SystemFilePaths.ProjectTempDir;
		}

		protected override void DoTheWork()
		{
			workElements.Add(new PageSettingsMemoryResolver(this, CallbackOpType.SaveStart, client.Details));
			workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Stop)));
			// SortItems runs the status query right away rather than as a list entry, and the two
			// Add methods must follow it because they read the lists it fills.
			SortItems();
			AddSaveElements();
			AddFullSaveElements();
			// Deletion is done synchronously here, before the stop command or any save request in
			// the list has run.
			DeleteModifiedFiles();
			workElements.Add(new PageSettingsMemoryResolver(this, CallbackOpType.SaveEnd, client.Details));
			workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Start)));
			foreach (WorkElement item in workElements)
			{
				item.Run();
				foreach (WorkElementData outputDatum in item.OutputData)
				{
					// Output that is not BinaryProjectItemData is skipped.
					BinaryProjectItemData binaryData = outputDatum as BinaryProjectItemData;
					if (binaryData != null)
					{
						OutputData.Add(binaryData);
					}
				}
				base.FeedbackData.Add(new WorkElementStringData
				{
					StringData = item.Info.UserDescription
				});
			}
		}

		private void AddSaveElements()
		{
			foreach (ProjectItemStatusData item in itemsToSave)
			{
				ClientWorkElement item2 = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, dataMode));
				workElements.Add(item2);
			}
		}

		private void AddFullSaveElements()
		{
			foreach (ProjectItemStatusData item in itemsToSaveFully)
			{
				ClientWorkElement item2 = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, SaveRequestDataMode.Full));
				workElements.Add(item2);
			}
		}

		private void DeleteModifiedFiles()
		{
			foreach (ProjectItemFileData item in filesToDelete)
			{
				item.DeleteInFileSystem(tempDir);
				base.FeedbackData.Add(new FileModificationLogData
				{
					ModificationType = FileModificationType.DeletionInTempDir,
					ModificationTime = DateTime.Now,
					FsPath = item.GetFullPath(tempDir)
				});
			}
		}

		private void SortItems()
		{
			itemStatuses = GetItemStatuses();
			foreach (ProjectItemStatusData item in itemStatuses)
			{
				ProjectItemFileData projectItemFileData = new ProjectItemFileData
				{
					ClientTagName = client.Details.TagName,
					ItemFileName = item.ItemName
				};
				bool flag = projectItemFileData.ExistsInFileSystem(tempDir);
				// A Modified item in Data or Full mode only has its temp file deleted and gets no
				// save request in this run. A Deleted item, or one with no file on disk, is fully
				// saved. Otherwise NeedsSave decides; for example, in Data mode a New item already
				// on disk gets a normal save, and an unchanged one gets nothing.
				if (item.ModStatus == ModificationStatus.Modified && dataMode != SaveRequestDataMode.Metadata)
				{
					filesToDelete.Add(projectItemFileData);
				}
				else if (item.ModStatus == ModificationStatus.Deleted || !flag)
				{
					itemsToSaveFully.Add(item);
				}
				else if (NeedsSave(item))
				{
					itemsToSave.Add(item);
				}
			}
		}

		private IEnumerable<ProjectItemStatusData> GetItemStatuses()
		{
			// Only Metadata mode asks for metadata statuses; Data and Full both ask for data.
			ItemsGetMode getMode = ((dataMode == SaveRequestDataMode.Metadata) ? ItemsGetMode.Metadata : ItemsGetMode.Data);
			ClientWorkElement clientWorkElement = new ClientWorkElement(this, client, new GetItemsStatusWorkRequest(client.Details.TagName, getMode));
			clientWorkElement.Run();
			return clientWorkElement.OutputData.OfType<ProjectItemStatusData>();
		}

		private bool NeedsSave(ProjectItemStatusData data)
		{
			// In Data mode only New items are saved. In the other modes anything not Modified is
			// saved, which in Full mode covers every item that reaches this point.
			if (dataMode == SaveRequestDataMode.Data)
			{
				return data.ModStatus == ModificationStatus.New;
			}
			return data.ModStatus != ModificationStatus.Modified;
		}
	}
}
