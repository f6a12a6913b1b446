using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
/// <summary>
/// Aggregation element for save. Takes a list of file names and the client describes and save mode
/// </summary>
internal class SolutionSettingsActivityService : WorkElement
{
	public SolutionSettingsActivityService(WorkElement parent, string desc, ProxyClient proxyClient,
		SaveRequestDataMode saveRequestMode)
		: base(parent, desc)
	{
		pc = proxyClient;
		saveRequest = saveRequestMode;

		activeMessage = SystemFilePaths.ProjectTempDir;
	}

	protected override void DoTheWork()
	{
		// Requests run in the order added: save start, client switched to save mode, item saves,
		// clears, temp-dir deletes, save end, client resumed.
		requests.Add(new ServerProviderActivityService(this, CallbackOpType.SaveStart, pc.Details));

		// Starts the save proccess by sending a command to the client
		requests.Add(new ClientWorkElement(this, pc, new CommandModeWorkRequest(pc.Details.TagName, CommandMode.SaveWork)));
        
		// Must run first: it sorts the client's items into the three lists the next calls read.
		EditFile();
        LoadTemplate();
        ShowContext();
        // Deletes happen right here, while the requests list is only being built, before any
        // request runs.
        DisconnectAction();

		// Stops the save proccess by sending a command to the client
		requests.Add(new ServerProviderActivityService(this, CallbackOpType.SaveEnd, pc.Details));
		requests.Add(new ClientWorkElement(this, pc, new CommandModeWorkRequest(pc.Details.TagName, CommandMode.Resume)));

		foreach (WorkElement request in requests)
		{
			request.Run();


			foreach (WorkElementData data in request.OutputData)
            {
                var binaryData = data as BinaryProjectItemData;
				// Items that are not BinaryProjectItemData are skipped.
				if (binaryData != null)
				{
					OutputData.Add(binaryData);
				}
			}

			FeedbackData.Add(new WorkElementStringData {
                StringData = request.Info.UserDescription	
			});
		}
	}

    private void LoadTemplate()
    {
        foreach (var saveItem in itemToSave)
        {
            var work = new ClientWorkElement(this, pc, new SaveWorkRequest(saveItem.ItemName, pc.Details.TagName, saveRequest));
            requests.Add(work);
        }
    }

    private void ShowContext()
    {
        foreach (var clearItem in itemMisssing)
        {
            var work = new ClientWorkElement(this, pc, new SaveWorkRequest(clearItem.ItemName, pc.Details.TagName, SaveRequestDataMode.Normal));
            requests.Add(work);
        }
    }

    // Removes renamed items from the temporary directory
    private void DisconnectAction()
    {
        foreach (var deleteItem in deleteRequests)
        {
            deleteItem.DeleteInFileSystem(activeMessage);

            var data = new FileModificationLogData
            {
                ModificationType = FileModificationType.DeletionInTempDir,
                ModificationTime = System.DateTime.Now,
                FsPath = deleteItem.GetFullPath(activeMessage),
            };
            FeedbackData.Add(data);
        }
    }

    private void EditFile()
    {
        itemsToSave = FindRegistry();

        // In the normal mode, then get everything that had been modified
        // In the append mode, we get nothing + all files that are in an error state or that don't exist
        // In force-save mode, we get everything, which should always save
        foreach (var item in itemsToSave)
        {
            // Necessary for manipulating the files later
            var strippedItem = new ProjectItemFileData
            {
                ClientTagName = pc.Details.TagName,
                ItemFileName = item.ItemName
            };

            var itemExists = strippedItem.ExistsInFileSystem(activeMessage);
            // In Force mode renamed items are never deleted; they fall through to the
            // error/missing and IsSave checks.
            if (item.ModStatus == ModificationStatus.Renamed && saveRequest != SaveRequestDataMode.Force)
            {
                deleteRequests.Add(strippedItem);
            }
            else if (item.ModStatus == ModificationStatus.Error || !itemExists)
            {
				itemMisssing.Add(item);
            }
            else if (IsSave(item))
            {
                itemToSave.Add(item);
            }
        }
    }

    /// <summary>
    /// Gets the ItemStatus list from the client. The remembered list depends on the save mode chosen for this object.
    /// </summary>
    /// <returns>The registry.</returns>
    private IEnumerable<ProjectItemStatusData> FindRegistry()
    {
        // Only Force asks the client for every item; Normal and Modified both ask for modified
        // items only.
        var getMode = saveRequest == SaveRequestDataMode.Force ? ItemsGetMode.Force : ItemsGetMode.Modified;
        var deviceInfo = new ClientWorkElement(this, pc, new GetItemsStatusWorkRequest(pc.Details.TagName, getMode));

        deviceInfo.Run();

        return deviceInfo.OutputData.OfType<ProjectItemStatusData>();
    }

    // Determines whether a particular item [given its ModificationStatus] should be included in the output requests
    bool IsSave(ProjectItemStatusData item)
    {
        // In Modified mode only Modified items are saved; in any other mode every non-renamed item
        // is saved.
        return saveRequest == SaveRequestDataMode.Modified ? item.ModStatus == ModificationStatus.Modified : item.ModStatus != ModificationStatus.Renamed;
    }

	/// <summary>
	/// The save mode passed to the constructor
	/// </summary>
	private readonly SaveRequestDataMode saveRequest;

	/// <summary>
	/// The client being saved [using the save passed to the constructor]
	/// </summary>
	private readonly ProxyClient pc;

    /// <summary>
    /// Item status list reported by the client
    /// </summary>
    private IEnumerable<ProjectItemStatusData> itemsToSave;

    /// <summary>
    /// Files to be deleted
    /// </summary>
    readonly List<ProjectItemFileData> deleteRequests =
        new List<ProjectItemFileData>();

    /// <summary>
    /// Items to be saved with the save mode of this object
    /// </summary>
    readonly List<ProjectItemStatusData> itemToSave =
        new List<ProjectItemStatusData>();

    /// <summary>
    /// Items that are in an error state or missing from the file system
    /// </summary>
    readonly List<ProjectItemStatusData> itemMisssing =
        new List<ProjectItemStatusData>();

	/// <summary>
	/// Stores the requests to run
	/// </summary>
	readonly List<WorkElement> requests = new List<WorkElement>();

	/// <summary>
	/// Temporary project directory
	/// </summary>
	private readonly string activeMessage;
}
}
