using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// A <see cref="ProjectTreeServerLayout"/> that produces work for updating
	/// the metadata in the Working Directory with the client list and
	/// system capabilities and then saving that client list in the Working Directory, if one exists.
	/// </summary>
	/// <seealso cref="ProjectTreeServerLayout" />
	internal class WindowHelperServerLayout : ProjectTreeServerLayout
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowHelperServerLayout"/> class.
		/// </summary>
		/// <param name="parent">Parent of this work element.</param>
		/// <param name="description">Description of this work element.</param>
		/// <param name="metadataPath">Absolute path to folder for file metadata for save.</param>
		/// <param name="clientsToSave">The clients to save.</param>
		public WindowHelperServerLayout(ProjectTreeServerLayout parent, string description, string metadataPath, List<ProxyClientDetails> clientsToSave)
			: base(parent, description)
		{
			this.metadataPath = metadataPath;
			ClientsToSave = clientsToSave;
		}

		/// <summary>
		/// Gets the clients to save.
		/// </summary>
		/// <value>The clients to save.</value>
		public List<ProxyClientDetails> ClientsToSave
		{
			get
			{
				return clientsToSave;
			}

			private set
			{
				clientsToSave = value;
			}
		}

		/// <summary>
		/// Gets the created metadata.
		/// </summary>
		/// <value>
		/// The created metadata.
		/// </value>
		public ProjectMetadata CreatedMetadata
		{
			get
			{
				return createdMetadata;
			}

			private set
			{
				createdMetadata = value;
			}
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			// Clients must be merged before the metadata is built, because the metadata takes
			// ClientsToSave as its SavedClients list and so records whatever the merge added.
			AddMissingClients();
			CreateMetadata(metadataPath);
		}

		/// <summary>
		/// Fills the output list with new work elements to write metadata to a file.
		/// </summary>
		private void CreateMetadata(string path)
		{
			Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			SampleRate sampleRate = ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

			var metadata = new ProjectMetadata(model, sampleRate)
			{
				MajorVersion = 5,
				MinorVersion = 0,
				FullPathOnDisk = path,
				SavedClients = ClientsToSave,
				LastSavedTime = DateTime.Now,
				SystemSoftwareVersionsStr =
					StubProviderServerLayout.Instance.SoftwareVersion
			};

			// The metadata is stored before the work elements are queued, so CreatedMetadata holds
			// the same object that the main work element writes.
			CreatedMetadata = metadata;


			var main = new NodeTableServerLayout
						   {Metadata = CreatedMetadata};

			var info = new PartitionLayoutServerLayout
						   {Metadata = new ProjectInfo(path)};

			// Both elements go to OutputData, where the parent moves them into the input of the
			// element that writes to the file system. They also go to FeedbackData so the result
			// can be reported.
			OutputData.Add(main);
			OutputData.Add(info);

			FeedbackData.Add(main);
			FeedbackData.Add(info);
		}

		private void AddMissingClients()
		{
			List<ProxyClientDetails> list = StubProviderServerLayout.Instance.Server.State.InsertSymbol();

			foreach (ProxyClientDetails details in list)
			{
				// Clients are matched by TagName alone. A connected client whose tag is already in
				// the list is skipped, so the caller's entry for that tag wins over the live one.
				if (!ClientsToSave.Exists(saved => saved.TagName == details.TagName))
				{
					ClientsToSave.Add(details);
				}
			}

			// Clients that were saved before but are not connected now are kept by reading back
			// the existing metadata in the working directory. Without this step a save would drop
			// them from SavedClients. When no metadata exists, only the connected clients are
			// recorded.
			if (DeploymentTreeServerLayout.LoadPage(Utils.PathDictionaryServerLayout.FreeLine))
			{
				List<ProxyClientDetails> clientsLocation =
					DeploymentTreeServerLayout.EnablePane(Utils.PathDictionaryServerLayout.FreeLine).SavedClients;

				foreach (ProxyClientDetails client in clientsLocation)
				{
					if (!ClientsToSave.Exists(saved => saved.TagName == client.TagName))
					{
						ClientsToSave.Add(client);
					}
				}
			}
		}

		private readonly string metadataPath;
		private List<ProxyClientDetails> clientsToSave;
		private ProjectMetadata createdMetadata;
	}

	internal abstract class MethodFactoryServerLayout : ProjectTreeServerLayout
	{
		/// <summary>
		/// The work elements that save the individual clients.
		/// </summary>
		private readonly List<DomainLoaderServerLayout> saveClientWorks = new List<DomainLoaderServerLayout>();

		/// <summary>
		/// The work element that writes all client data to the file system.
		/// </summary>
		private readonly ProjectTreeServerLayout saveDataWork;

		/// <summary>
		/// The save metadata work element.
		/// </summary>
		private readonly ProjectTreeServerLayout metadataWork;

		private List<WindowDictionaryServerLayout> clientsToSave;

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodFactoryServerLayout"/> class.
		/// </summary>
		/// <param name="jobId">The job id of this work element.</param>
		/// <param name="description">Description of this work element.</param>
		/// <param name="clients">The clients to save.</param>
		/// <param name="priority">The work priority (optional).</param>
		protected MethodFactoryServerLayout(int jobId, string description, List<WindowDictionaryServerLayout> clients, ThreadPriority? priority = null)
			: base(jobId, description, priority)
		{
			ClientsToSave = clients;

			// Save elements are queued in the constructor, so changes to ClientsToSave made after
			// construction do not change which clients are saved.
			QueueClientSaves();

			// The metadata element gets a new list projected from ClientsToSave. Clients it adds
			// in AddMissingClients are therefore recorded in the metadata but get no save work of
			// their own here.
			metadataWork = new WindowHelperServerLayout(
				this,
				"Create file metadata for save",
				Utils.PathDictionaryServerLayout.FreeLine,
				ClientsToSave.Select(client => client.Details).ToList());

			saveDataWork = new ComponentAttributeServerLayout(this, Utils.PathDictionaryServerLayout.FreeLine, priority);
		}

		/// <summary>
		/// Gets the clients to save.
		/// </summary>
		/// <value>The clients to save.</value>
		public List<WindowDictionaryServerLayout> ClientsToSave
		{
			get
			{
				return clientsToSave;
			}

			set
			{
				clientsToSave = value;
			}
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			// Every client save must run before its output is gathered. The client data goes into
			// the writer's input first, then the metadata, and the writer runs last, once all of
			// its input is present.
			saveClientWorks.ForEach(work => work.BuildDirectory());
			saveClientWorks.ForEach(work => saveDataWork.InputData.AddRange(work.OutputData));

			metadataWork.BuildDirectory();

			saveDataWork.InputData.AddRange(metadataWork.OutputData);
			// Notes added through SplitBuilder reach the file system only if they are added before
			// this call. Derived classes therefore call SplitBuilder before base.FindVector.
			saveDataWork.BuildDirectory();

			var clients = ClientsToSave.Select(client => client.Details.TagName).ToList();
			FeedbackData.Add(new ClientModificationLogData {ModificationType = StubFactoryServerLayout.nextPropStore, DataModificationTime = DateTime.Now, ModifiedClientNames = clients});
		}

		/// <summary>
		/// Adds the notes to the data that is written to the file system.
		/// </summary>
		/// <param name="notes">The user editable notes.</param>
		protected void SplitBuilder(string notes)
		{
			var noteWorkElement = new BookmarkAttributeServerLayout {Notes = new ArchiveNotes {UserEditableNotes = notes}};
			saveDataWork.InputData.Add(noteWorkElement);
		}

		/// <summary>
		/// Queues a save work element for every client.
		/// </summary>
		private void QueueClientSaves()
		{
			foreach (WindowDictionaryServerLayout client in ClientsToSave)
			{
				// A client folder that already exists in the working directory means an earlier
				// save. Only missing or modified files are copied in that case. A client with no
				// folder has all of its items saved as new.
				bool directoryExists = Directory.Exists(Path.Combine(Utils.PathDictionaryServerLayout.FreeLine, client.Details.TagName));

				SaveRequestDataMode mode = directoryExists
												? SaveRequestDataMode.CopyMissingOrModifiedFiles
												: SaveRequestDataMode.AddNewItems;

				saveClientWorks.Add(new DomainLoaderServerLayout(this, "Save proxy client " + client.Details, client, mode));
			}
		}
	}

	/// <summary>
	/// Copy all saved clients to a specified background directory.
	/// </summary>
	/// <seealso cref="MethodFactoryServerLayout" />
	internal class TextFileStackServerLayout : MethodFactoryServerLayout
	{
		/// <summary>
		/// The work element that copies the saved data to the background directory.
		/// </summary>
		private readonly ProjectInfoServerLayout copyToBackgroundWork;

		/// <summary>
		/// Initializes a new instance of the <see cref="TextFileStackServerLayout"/> class.
		/// </summary>
		public TextFileStackServerLayout(int jobId, string description, List<WindowDictionaryServerLayout> clients, ThreadPriority? priority)
			: base(jobId, description, clients, priority)
		{
			copyToBackgroundWork = new ProjectInfoServerLayout(this, "Copy to background directory", Utils.PathDictionaryServerLayout.FreeLine);
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			// The notes go into the writer's input before the base work runs. The copy to the
			// background directory runs last, after everything has been written.
			SplitBuilder(StubProviderServerLayout.Instance.Server.State.AttachNode);

			base.FindVector();

			copyToBackgroundWork.BuildDirectory();
		}
	}

	/// <summary>
	/// Saves all clients and zips the saved data to an archive.
	/// </summary>
	/// <seealso cref="MethodFactoryServerLayout" />
	internal class DockingPaneSettingsServerLayout : MethodFactoryServerLayout
	{
		private readonly string archivePath;

		/// <summary>
		/// The work element that zips the saved data to the archive.
		/// </summary>
		private readonly ClientTableServerLayout zipWork;

		/// <summary>
		/// Initializes a new instance of the <see cref="DockingPaneSettingsServerLayout"/> class.
		/// </summary>
		public DockingPaneSettingsServerLayout(int jobId, string description, string archivePath, List<WindowDictionaryServerLayout> clients)
			: base(jobId, description, clients)
		{
			this.archivePath = archivePath;

			zipWork = new ClientTableServerLayout(
				this,
				"Zip saved data to archive",
				this.archivePath,
				Utils.PathDictionaryServerLayout.FreeLine,
				DomainDesignerServerLayout.nextPropStore);
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			SplitBuilder(StubProviderServerLayout.Instance.Server.State.AttachNode);

			// The comment is set before base.FindVector and the zip, so the archive is created
			// with it.
			if (Options.Options.IsLiveFamily)
			{
				zipWork.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
			}

			base.FindVector();

			// Legacy folders are renamed after all data is written and before zipping, so the
			// archive holds the new names.
			ConvertLegacyDirectoryNames();

			zipWork.BuildDirectory();
		}

		private void ConvertLegacyDirectoryNames()
		{
			// For each folder in this list that exists, the name gains a "Remote" prefix. For
			// example, FrontPanel1 becomes RemoteFrontPanel1.
			string[] names = new string[]
								 {
									 "FrontPanel1",
									 "FrontPanel2",
									 "SmallScreen1",
									 "SmallScreen2"
								 };
			foreach (string name in names)
			{
				try
				{
					string legacyName = Path.Combine(Utils.PathDictionaryServerLayout.FreeLine, name);

					trace.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", legacyName);

					if (Directory.Exists(legacyName))
					{
						string newName = Path.Combine(Utils.PathDictionaryServerLayout.FreeLine, "Remote" + name);

						trace.TraceEvent(
							TraceEventType.Information,
							0,
							"Moving {0} to {1} because no matching proxy was found",
							legacyName,
							newName);

						// Directory.Move throws if the target already exists. The catch below then
						// logs the error, the remaining names are still tried, and the zip still
						// goes ahead.
						Directory.Move(legacyName, newName);
					}
				}
				catch (Exception exception)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", exception);
				}
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error, true);
	}

	/// <summary>
	/// A <see cref="ProjectTreeServerLayout"/> whose work is to write its input data
	/// to the given directory, creating the directory if needed.
	/// </summary>
	/// <seealso cref="ProjectTreeServerLayout" />
	internal class ComponentAttributeServerLayout : ProjectTreeServerLayout
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentAttributeServerLayout"/> class.
		/// </summary>
		/// <param name="parent">Parent of this work element.</param>
		/// <param name="folderPath">
		/// The full path to the folder the data is written to.
		/// </param>
		/// <param name="priority">The work priority (optional).</param>
		public ComponentAttributeServerLayout(ProjectTreeServerLayout parent, string folderPath, ThreadPriority? priority = null)
			: base(parent, "Save all client data to FS", priority)
		{
			this.folderPath = folderPath;
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			// The folder is created when needed so that writing the input never fails on a missing
			// path. Input items of other types are ignored.
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}


			foreach (WorkElementData data in InputData)
			{
				if (data is OptionsListServerLayout)
				{
					(data as OptionsListServerLayout).ExitPlugin(folderPath);
				}
			}
		}

		private readonly string folderPath;
	}

	/// <summary>
	/// Save a single client in a system's
	/// current Working Directory.
	/// </summary>
	/// <seealso cref="ProjectTreeServerLayout" />
	internal class DomainLoaderServerLayout : ProjectTreeServerLayout
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DomainLoaderServerLayout"/> class.
		/// </summary>
		/// <param name="parent">Parent of this work element.</param>
		/// <param name="description">Description of this work element.</param>
		/// <param name="client">The client.</param>
		/// <param name="saveMode">The save mode.</param>
		public DomainLoaderServerLayout(ProjectTreeServerLayout parent, string description, WindowDictionaryServerLayout client, SaveRequestDataMode saveMode)
			: base(parent, description)
		{
			this.client = client;
			this.saveMode = saveMode;
			workingDirectory = Utils.PathDictionaryServerLayout.FreeLine;
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// </summary>
		protected override void FindVector()
		{
			// The client is put into saving mode before any item work and back to normal after it.
			// The queue runs in order, so every item save falls between these two requests.
			workQueue.Add(new MenuItemManagerServerLayout(this, CallbackOpType.SaveStart, client.Details));

			workQueue.Add(
				new BitmapTokenServerLayout(
					this,
					"Save work start for " + client.Details.TagName,
					client,
					new CommandModeWorkRequest(client.Details.TagName, CommandMode.Saving)));

			// Sorting must come before the item saves are queued because it fills the modified,
			// new and removed lists.
			SortItems();

			QueueModifiedItemSaves();

			QueueNewItemSaves();

			// Removed items are deleted at once while the queue is being built, not through the
			// queue. Their files are therefore gone before any save request runs.
			DeleteRemovedItems();

			workQueue.Add(new MenuItemManagerServerLayout(this, CallbackOpType.SaveEnd, client.Details));

			workQueue.Add(
				new BitmapTokenServerLayout(
					this,
					"Save work finish for " + client.Details.TagName,
					client,
					new CommandModeWorkRequest(client.Details.TagName, CommandMode.Normal)));

			foreach (ProjectTreeServerLayout work in workQueue)
			{
				work.BuildDirectory();

				foreach (WorkElementData data in work.OutputData)
				{
					// Output that is not BinaryProjectItemData becomes null through the as cast,
					// and that null is still added to OutputData.
					BinaryProjectItemData item = data as BinaryProjectItemData;

					OutputData.Add(item);
				}

				FeedbackData.Add(new WorkElementStringData {StringData = work.CloneConnection.UserDescription});
			}
		}

		/// <summary>
		/// Queues the saves of the modified items.
		/// </summary>
		private void QueueModifiedItemSaves()
		{
			foreach (ProjectItemStatusData data in modifiedItems)
			{
				var fileWorkElem = new BitmapTokenServerLayout(
					this,
					saveMode + " for item " + data.ItemName,
					client,
					new SaveWorkRequest(data.ItemName, client.Details.TagName, saveMode));

				workQueue.Add(fileWorkElem);
			}
		}

		/// <summary>
		/// Queues the saves of the new items.
		/// </summary>
		private void QueueNewItemSaves()
		{
			foreach (ProjectItemStatusData data in newItems)
			{
				BitmapTokenServerLayout fileWorkElem = new BitmapTokenServerLayout(
					this,
					"Add new item " + data.ItemName,
					client,
					new SaveWorkRequest(data.ItemName, client.Details.TagName, SaveRequestDataMode.AddNewItems));

				workQueue.Add(fileWorkElem);
			}
		}

		/// <summary>
		/// Deletes the files of the removed items.
		/// </summary>
		private void DeleteRemovedItems()
		{
			foreach (ProjectItemFileData data in removedItems)
			{
				data.ClearMenu(workingDirectory);

				FeedbackData.Add(
					new FileModificationLogData
					{
						ModificationType = FileScopeServerLayout.syncObjectCache,
						ModificationTime = DateTime.Now,
						FsPath = data.DisconnectEditor(workingDirectory)
					});
			}
		}

		/// <summary>
		/// Sorts the items to save into removed, new and modified items.
		/// </summary>
		private void SortItems()
		{
			itemsToSave = GetItemsToSave();

			foreach (ProjectItemStatusData data in itemsToSave)
			{
				var showFileItem = new ProjectItemFileData {ClientTagName = client.Details.TagName, ItemFileName = data.ItemName};

				bool fileExists = showFileItem.GenerateOutline(workingDirectory);

				// Removals are skipped when every file is copied, because a full copy does not
				// delete anything. In that mode a removed item falls through to the later checks.
				if (data.ModStatus == ModificationStatus.Removed && saveMode != SaveRequestDataMode.CopyAllFiles)
				{
					removedItems.Add(showFileItem);
				}
				else if (data.ModStatus == ModificationStatus.Added || !fileExists)
				{
					newItems.Add(data);
				}
				else if (ShouldSaveItem(data))
				{
					modifiedItems.Add(data);
				}
			}
		}

		/// <summary>
		/// Gets the items to save.
		/// </summary>
		/// <returns>Returns items to be saved.</returns>
		private IEnumerable<ProjectItemStatusData> GetItemsToSave()
		{
			// A full copy asks the client for every item. Other modes ask only for the items that
			// are missing from the background folder.
			ItemsGetMode getMode = saveMode == SaveRequestDataMode.CopyAllFiles
									   ? ItemsGetMode.GetAll
									   : ItemsGetMode.GetProjectItemsMissFromBackground;

			var getWorkElement = new BitmapTokenServerLayout(
				this,
				"Get items to save/copy",
				client,
				new GetItemsStatusWorkRequest(client.Details.TagName, getMode));

			// This runs at once, not through the work queue, because its output decides what gets
			// queued.
			getWorkElement.BuildDirectory();

			return getWorkElement.OutputData.OfType<ProjectItemStatusData>();
		}

		/// <summary>
		/// Determines whether the item should be saved.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>Returns whether the item should be saved.</returns>
		private bool ShouldSaveItem(ProjectItemStatusData item)
		{
			// In copy-missing-or-modified mode only Modified items are saved again. In other modes
			// any item that is not Removed qualifies.
			if (saveMode == SaveRequestDataMode.CopyMissingOrModifiedFiles)
			{
				return item.ModStatus == ModificationStatus.Modified;
			}

			return item.ModStatus != ModificationStatus.Removed;
		}


		private readonly WindowDictionaryServerLayout client;
		private readonly SaveRequestDataMode saveMode;
		private readonly string workingDirectory;
		private readonly List<ProjectItemStatusData> modifiedItems = new List<ProjectItemStatusData>();
		private readonly List<ProjectItemStatusData> newItems = new List<ProjectItemStatusData>();
		private readonly List<ProjectItemFileData> removedItems = new List<ProjectItemFileData>();

		/// <summary>
		/// The Work Queue
		/// </summary>
		private readonly List<ProjectTreeServerLayout> workQueue = new List<ProjectTreeServerLayout>();
		private IEnumerable<ProjectItemStatusData> itemsToSave;
	}

	/// <summary>
	/// <para>Do the supplied work on the named client.</para>
	/// Causes further WorkElements to be created and put into this (the parent) WorkElement's
	/// OutputQueue. Child WorkElements are transfered to the object's parent after the
	/// object's WorkAt method completes. When the parent works, it will find the ClientUpdateWork
	/// to update the associated ProxyClientDetails.
	/// </summary>
	public class BitmapTokenServerLayout : ProjectTreeServerLayout
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientWorkElement", true);

		private WindowDictionaryServerLayout proxy;

		private ClientWorkRequest clientWorkRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitmapTokenServerLayout"/> class.
		/// </summary>
		/// <param name="parent">Parent of this work element.</param>
		/// <param name="description">Description of this work element.</param>
		/// <param name="proxyHolder">The proxy client Proxy holder.</param>
		/// <param name="request">WorkState of the client.</param>
		public BitmapTokenServerLayout(ProjectTreeServerLayout parent, string description, WindowDictionaryServerLayout proxyHolder, ClientWorkRequest request)
			: base(parent, string.Concat(proxyHolder.Details.TagName, ":", description))
		{
			Proxy = proxyHolder;
			ClientWorkRequest = request;
			ClientWorkRequest.Description = description;
		}

		/// <summary>
		/// Gets or sets the proxy holder.
		/// </summary>
		/// <value>The proxy holder.</value>
		public WindowDictionaryServerLayout Proxy
		{
			get
			{
				return proxy;
			}

			protected set
			{
				proxy = value;
			}
		}

		/// <summary>
		/// Gets or sets the work request.
		/// </summary>
		/// <value>The work request.</value>
		public ClientWorkRequest ClientWorkRequest
		{
			get
			{
				return clientWorkRequest;
			}

			private set
			{
				clientWorkRequest = value;
			}
		}

		/// <summary>
		/// Executes the main work for the object on the server.
		/// Puts the ClientWorkRequest to the Client and retrieves any Output
		/// from the ClientWorkRequest and puts it in the OutputData List.
		/// </summary>
		protected override void FindVector()
		{
			trace.TraceEvent(TraceEventType.Information, 0, "DoTheWork called on proxy {0} with request type {1}", Proxy, ClientWorkRequest.GetType());

			// The element's input is handed to the request before it is sent to the client. Output
			// is taken back only when the call succeeds.
			ClientWorkRequest.InputData.AddRange(InputData);

			try
			{
				if (Priority.HasValue)
				{
					ClientWorkRequest.Priority = Priority;
				}

				Proxy.ExitActivator(ClientWorkRequest);
			}
			catch (Exception)
			{
				// The user error message is built from the request's status before rethrowing, so
				// the failure can be reported with context.
				UserErrorMessage = ClientWorkRequest.Description + ": "
				                   + ClientWorkRequest.StatusString;

				throw;
			}

			OutputData.AddRange(ClientWorkRequest.OutputData);
		}

		/// <summary>
		/// This type of work element should never have a derived child type, so throw if we get called.
		/// </summary>
		/// <param name="parent">Parent of this work element.</param>
		protected override void DeleteEmulator(ProjectTreeServerLayout parent)
		{
			// Every call throws, so this element can never have children.
			throw new InvalidOperationException("Cannot create derived WorkElements from ClientWorkElement");
		}
	}

	/// <seealso cref="InvalidOperationException" />
	internal class ResourceServiceServerLayout : InvalidOperationException
	{
		public ResourceServiceServerLayout(string message, PartitionQueueServerLayout sourceElement)
			: base(message)
		{
			SourceElementInfo = sourceElement;
		}

		public ResourceServiceServerLayout(string message, PartitionQueueServerLayout sourceElement, Exception innerException)
			: base(message, innerException)
		{
			SourceElementInfo = sourceElement;
		}

		public PartitionQueueServerLayout SourceElementInfo
		{
			get
			{
				return sourceElementInfo;
			}

			set
			{
				sourceElementInfo = value;
			}
		}

		private PartitionQueueServerLayout sourceElementInfo;
	}

	/// <summary>
	/// The parent work element for checking clients for unsaved data.
	/// </summary>
	/// <seealso cref="DialogManagerServerLayout" />
	public class ReferenceEventArgsServerLayout : DialogManagerServerLayout
	{
		public ReferenceEventArgsServerLayout()
			: base("Check clients for unsaved data", StubProviderServerLayout.Instance.Server.Clients.InsertSymbol())
		{
			// Checking for unsaved data uses no XML file and no drive edits. Clearing all clients
			// below enables both.
			ShowXmlFile = false;
			EditDrive = false;

			ConfigureWorkElements();

			ChangeGroup();
		}

		/// <summary>
		/// Configures the WorkElements.
		/// </summary>
		private void ConfigureWorkElements()
		{
			MainWorkElement = new ImageTokenServerLayout(JobId, Description, TargetProxies);

			// This job has nothing to undo, so its recovery elements do no real work.
			ErrorRecoveryWorkElement
				= new AspectTreeServerLayout(JobId, "Dummy error recovery work.");

			CancelRecoveryWorkElement
				= new AspectTreeServerLayout(JobId, "Dummy cancel work");
		}
	}

	/// <summary>
	/// The parent work element for clearing all clients.
	/// </summary>
	/// <seealso cref="DialogManagerServerLayout" />
	public class DirectoryResolverServerLayout : DialogManagerServerLayout
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryResolverServerLayout"/> class.
		/// </summary>
		public DirectoryResolverServerLayout()
			: base("Clear all clients", StubProviderServerLayout.Instance.Server.Clients.AttachNode())
		{
			ShowXmlFile = true;
			EditDrive = true;

			ConfigureWorkElements();

			ChangeGroup();
		}

		/// <summary>
		/// Configures the WorkElements.
		/// </summary>
		private void ConfigureWorkElements()
		{
			MainWorkElement = new AspectProviderServerLayout(JobId, Description, TargetProxies, TeltanexScopeServerLayout.syncObjectCache, FunctionHelperServerLayout.syncObjectCache);

			// When clearing fails, this element still clears the clients that remain working.
			ErrorRecoveryWorkElement
				= new ReferenceSiteServerLayout(JobId, "Fail-safe clear of remaining good clients.", TargetProxies);

			CancelRecoveryWorkElement
				= new AspectTreeServerLayout(JobId, "Dummy cancel work");
		}
	}
}
