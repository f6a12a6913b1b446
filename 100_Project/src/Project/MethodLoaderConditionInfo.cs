namespace Project
{
	using System;

	using System.Collections.Generic;


	using System.IO;

	using System.Linq;


	using System.Threading;
	
	using PRIRORA.NetworkTypes;

	using PRIRORA.ProjectLib;

	using PRIRORA.UtilsLib;


	#region MethodLoaderConditionInfo
	
	/// <summary>
	/// This serves as a base class for hierarchical save operations.
	/// </summary>
	
	internal abstract class MethodLoaderConditionInfo : WorkElement
	{
		/// <summary>
		/// The save tree is built once, here, so the UseIfModified or Normal choice reflects the
		/// temp folder as it stands when this object is created, not when it runs.
		/// </summary>
		protected MethodLoaderConditionInfo(int id,
		                                         string description,
		                                         List<ProxyClient> clients,
		                                         ThreadPriority? priority = null)
			: base(id, description, priority)
		{
			ClientsToSave = clients;
			
			// Create a save operation for each client
			CreateClientSaveElements();

			// Metadata covers every client passed in, whether or not its save produced any output.
			metadataElement = new TreeNodeSetConditionInfo(this,
			                                      "Create file metadata for save",
			                                      SystemFilePaths.ProjectTempDir,
			                                      ClientsToSave.Select(client => client.Details).ToList());
			// The writer gets this object's priority, while the per-client saves and the metadata
			// step are created without one.
			saveToFsElement = new ResourceContextConditionInfo(this, SystemFilePaths.ProjectTempDir, priority);
		}

		private readonly List<ResourceDesignerConditionInfo> clientSaveElements = new List<ResourceDesignerConditionInfo>();
		private readonly WorkElement saveToFsElement;
		private readonly WorkElement metadataElement;
        private List<ProxyClient> clientsToSave;

		public List<ProxyClient> ClientsToSave { get => clientsToSave; set => clientsToSave = value; }

		/// <summary>
		/// Order matters: client outputs and metadata must all be in the writer's input before it
		/// runs, since it writes only what it holds at that moment.
		/// </summary>
		protected override void DoTheWork()
		{
			// Run each client save
			clientSaveElements.ForEach(element => element.Run());

			// Concatenate the result of each item to the data list
			clientSaveElements.ForEach(CollectOutput);

			metadataElement.Run();

			// Add the file metadata to the data to save
			saveToFsElement.InputData.AddRange(metadataElement.OutputData);

			// Finally, save all the data to its final save location
			saveToFsElement.Run();
			
			// Log which clients were saved
			var clientsSaved = ClientsToSave.Select(client => client.Details.TagName).ToList();
			FeedbackData.Add(new ClientModificationLogData
			                                       {
			                                       	ModificationType = Modification.Save,
			                                       	DataModificationTime = DateTime.Now,
			                                       	ModifiedClientNames = clientsSaved
			                                       });
		}

		/// <summary>
		/// Call before the base DoTheWork runs, otherwise the notes miss the single write pass.
		/// </summary>
		protected void DeployBuilder(string notes)
		{
			var notesWrapper = new ArchiveNotesWrapper{Notes = new ArchiveNotes{UserEditableNotes = notes}};
			saveToFsElement.InputData.Add(notesWrapper);
		}
		
		/// <summary>
		/// This generates a save operation for each client.
		/// </summary>
		
		private void CreateClientSaveElements()
		{
			foreach (var c in ClientsToSave)
			{
				// Set the incremental only flag depending on whether the files
				// exist on disk already
				var tagFolderExists = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, c.Details.TagName));
				// An existing tag folder means an earlier save is on disk, so only modified items
				// are requested; otherwise everything differing from base is saved.
				var mode = tagFolderExists ? SaveRequestDataMode.UseIfModified : SaveRequestDataMode.Normal;
				
				clientSaveElements.Add(new ResourceDesignerConditionInfo(this,
				                                   "Save proxy client " + c.Details,
				                                   c,
				                                    mode));
			}
		}

		private void CollectOutput(ResourceDesignerConditionInfo element)
		{
			saveToFsElement.InputData.AddRange(element.OutputData);
		}
	}
	#endregion
}
