namespace Project
{
	using System;

	using System.Collections.Generic;



	using System.Linq;

    using PRIRORA.NetworkTypes;

	using PRIRORA.ProjectLib;

	using PRIRORA.UtilsLib;

	#region ResourceDesignerConditionInfo
	
	/// <summary>
	/// Carries the ElementInfo of the element that failed, so a handler can tell which step raised
	/// it.
	/// </summary>
	internal class SelectionSetConditionInfo : InvalidOperationException
	{
		public SelectionSetConditionInfo(string message, ElementInfo elementInfo) : base(message)
		{
			SourceElementInfo = elementInfo;
		}

		public SelectionSetConditionInfo(string message, ElementInfo elementInfo, Exception inner) : base(message, inner)
		{
			SourceElementInfo = elementInfo;
		}

		private ElementInfo sourceElementInfo;

		public ElementInfo SourceElementInfo { get =>
                                                                       sourceElementInfo;
                                                                       set => sourceElementInfo = value; }
	}

	/// <summary>
	/// Save a proxy client to the specified directory.
	/// </summary>
	
	internal class ResourceDesignerConditionInfo : WorkElement
	{
		public ResourceDesignerConditionInfo(WorkElement parent, string description,
		                                ProxyClient client, SaveRequestDataMode mode)
			: base(parent, description)
		{
			this.client = client;
			saveMode = mode;
			tempDir = SystemFilePaths.ProjectTempDir;
		}
		
		private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
		private readonly List<ProjectItemStatusData> itemsToForceSave = new List<ProjectItemStatusData>();
		// Files to delete because their items are unmodified from base
		private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
		private readonly List<WorkElement> workElements = new List<WorkElement>();
		
		private readonly ProxyClient client;
		private readonly SaveRequestDataMode saveMode;
		private readonly string tempDir;

		private IEnumerable<ProjectItemStatusData> itemStatuses;
		
		/// <summary>
		/// Steps are only queued first and run afterwards in order: SaveStart, cache mode, saves,
		/// forced saves, SaveEnd, normal mode. Sorting queries the client immediately, before the
		/// cache-mode request has run.
		/// </summary>
		protected override void DoTheWork()
		{
			// Send beginning message to client
			workElements.Add(new SymbolResolverConditionInfo(this, CallbackOpType.SaveStart,
			                                               client.Details));
			
			// Put the client into cache mode
			workElements.Add(new ClientWorkElement(this, client,
			                                         new CommandModeWorkRequest(client.Details.TagName,
			                                                                    CommandMode.Cache)));

			// Determine which items we don't need to save
			SortItems();
			
			
			AddSaveElements();
			AddForcedSaveElements();
			// Deletions happen right away, while the list is still being built, before any save
			// request goes out.
			DeleteUnmodifiedFiles();
			// Restore the proxy client from cache
			workElements.Add(new SymbolResolverConditionInfo(this, CallbackOpType.SaveEnd,
			                                               client.Details));
			workElements.Add(new ClientWorkElement(this, client,
			                                         new CommandModeWorkRequest(client.Details.TagName, CommandMode.Normal)));

			foreach (var instance in workElements)
			{
				instance.Run();
				foreach (var data in instance.OutputData)
				{
					// Output that is not BinaryProjectItemData is dropped.
					var itemData = data as BinaryProjectItemData;
					if (itemData != null)
					{
						OutputData.Add(itemData);
					}
				}

				// Add any status data the client returned
				FeedbackData.Add(new WorkElementStringData{StringData = instance.Info.UserDescription});
			}
		}
		


		/// <summary>
		/// This begins save operations for all project items in the
		/// given client.
		/// </summary>

		private void AddSaveElements()
		{
			foreach (var item in itemsToSave)
			{
				var initialOptions = new ClientWorkElement(this,
				                                           client,
				                                           new SaveWorkRequest(item.ItemName,
				                                                               client.Details.TagName,
				                                                               saveMode));
				workElements.Add(initialOptions);
			}
		}

		private void AddForcedSaveElements()
		{
			foreach (var item in itemsToForceSave)
			{
				var initialOptions = new ClientWorkElement(this,
				                                           client,
				                                           new SaveWorkRequest(item.ItemName,
				                                                               client.Details.TagName,
				                                                               SaveRequestDataMode.Normal));
				workElements.Add(initialOptions);
			}
		}

		private void DeleteUnmodifiedFiles()
		{
			foreach (var fileData in filesToDelete)
			{
				fileData.DeleteInFileSystem(tempDir);
				FeedbackData.Add(new FileModificationLogData
				                                       {
				                                       	ModificationType =
				                                       		FileModificationType.DeletionInTempDir,
				                                       	ModificationTime = DateTime.Now,
				                                       	FsPath = fileData.GetFullPath(tempDir)
				                                       });
			}
		}

		/// <summary>
		/// Depending on the save mode, determine which items we need to save.
		/// </summary>

		private void SortItems()
		{
			// Get status data for each item in the client
			itemStatuses = GetItemStatuses();

			// Depending on the requested save mode, filter out items we don't need to save
			foreach (var ProjectItemStatusData in itemStatuses)
			{
				// The item's file on disk is identified by client tag name plus item name under
				// the temp directory.
				var fileData = new ProjectItemFileData {ClientTagName = client.Details.TagName, ItemFileName = ProjectItemStatusData.ItemName};

				var existsOnDisk = fileData.ExistsInFileSystem(tempDir);
				// Ordering of the branches sets precedence: an unchanged-from-base item is deleted
				// even if missing from disk, unless ForceResave was requested.
				if (ProjectItemStatusData.ModStatus == ModificationStatus.UnModifiedFromBase &&
				    saveMode != SaveRequestDataMode.ForceResave)
				{
					filesToDelete.Add(fileData);
				}
				// We always want to save items which aren't master base ok, since
				// we don't know what these items are
				else if (ProjectItemStatusData.ModStatus == ModificationStatus.NotMasterBase || existsOnDisk == false)
				{
					itemsToForceSave.Add(ProjectItemStatusData);
				}
				else if (ShouldSave(ProjectItemStatusData))
				{
					itemsToSave.Add(ProjectItemStatusData);
				}
			}
		}

		private IEnumerable<ProjectItemStatusData> GetItemStatuses()
		{
			// ForceResave asks for all items; every other mode only receives modified ones, so
			// unmodified items never reach the sort.
			var itemMode = saveMode == SaveRequestDataMode.ForceResave
				               ? ItemsGetMode.AllItems
				               : ItemsGetMode.OnlyModified;
			var statusWork = new ClientWorkElement(this, client,
			                                       new GetItemsStatusWorkRequest(client.Details.TagName,
			                                                                     itemMode));
			// This runs synchronously during DoTheWork, outside the queued workElements list.
			statusWork.Run();
			
			// For each item, determine if we do the actual save
			return statusWork.OutputData.OfType<ProjectItemStatusData>();
		}

		/// <summary>
		/// In UseIfModified mode only Modified items qualify, so other statuses that are neither
		/// base nor Modified are skipped.
		/// </summary>
		private bool ShouldSave(ProjectItemStatusData item)
		{
			if (saveMode == SaveRequestDataMode.UseIfModified)
			{
				return (item.ModStatus == ModificationStatus.Modified);
			}
			// Otherwise save every item that differs from the base
			return !(item.ModStatus == ModificationStatus.UnModifiedFromBase);
		}
	}
	#endregion
}
