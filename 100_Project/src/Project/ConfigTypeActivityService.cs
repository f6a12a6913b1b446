using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
/// <summary>
/// Saves every passed client into the project temp directory: one save worker per client, then a
/// metadata element, then a single element that writes all collected data to disk.
/// </summary>
internal abstract class ConfigTypeActivityService : WorkElement
{
	protected ConfigTypeActivityService(int myID, string desc, List<ProxyClient> saveClients, ThreadPriority? pri=null)
		: base(myID, desc, pri)
	{
		ClientsToSave = saveClients;

		// Must run after ClientsToSave is assigned, since it builds one save worker per client
		// from that list.
		UnregisterPath();

		rootWindow = new PluginScopeActivityService(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir,
			ClientsToSave.Select(x => x.Details).ToList());

		propStoreCollection = new BookmarkListActivityService(this, SystemFilePaths.ProjectTempDir, pri);
	}

	private void UnregisterPath()
	{
		foreach (ProxyClient client in ClientsToSave)
		{
			// A client whose directory already exists in the temp dir is saved in Modified mode,
			// so only changed items are requested; otherwise Normal mode saves them all.
			var requestMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName)) ? SaveRequestDataMode.Modified : SaveRequestDataMode.Normal;
			dataMap.Add(new SolutionSettingsActivityService(this, "Save proxy client " + client.Details, client, requestMode));
		}
	}
	/// <summary>
	/// Transfers the output data of the passed worker to the input of the file-system save element.
	/// </summary>
    private void DeployActivator(SolutionSettingsActivityService categoryHeader)
    {
        propStoreCollection.InputData.AddRange(categoryHeader.OutputData);
    }

    public List<ProxyClient> ClientsToSave
	{
		get;
		set;
	}

	protected override void DoTheWork()
	{
		// Compute directories & files that will be zipped. Note that this does not count the ProjectItem elements in
		// each client [the Save work elements above]. These are counted in SaveWorkRequest
		dataMap.ForEach(x => x.Run());
        // Runs only after every worker has run, so each worker's OutputData is complete when it is
        // copied into the file-system element's input.
        dataMap.ForEach(DeployActivator);

        // Use this to compute file sizes.
		rootWindow.Run();

		// Save data to file system

		propStoreCollection.InputData.AddRange(rootWindow.OutputData);


        // Runs last, after the client data, the metadata and any notes added through DeployLine
        // are all in its input.
        propStoreCollection.Run();

		var clientNames = ClientsToSave.Select(x => x.Details.TagName).ToList();
		FeedbackData.Add(new ClientModificationLogData
		{
			ModificationType = Modification.Save,
			DataModificationTime = DateTime.Now,
			ModifiedClientNames = clientNames
		});
	}

	/// <summary>
	/// Adds the notes as input to the file-system element, so it only takes effect if called before
	/// DoTheWork runs that element.
	/// </summary>
	protected void DeployLine(string categoryHeader)
	{
		var notesWrapper = new ArchiveNotesWrapper
		{
			Notes = new ArchiveNotes
			{
				UserEditableNotes = categoryHeader
			}
		};
		propStoreCollection.InputData.Add(notesWrapper);

	}

	private readonly List<SolutionSettingsActivityService> dataMap = new List<SolutionSettingsActivityService>();

	/// <summary>
	/// Writes the collected save data to the file system.
	/// </summary>
	private readonly WorkElement propStoreCollection;

	/// <summary>
	/// Determines the sizes of each Save Element so that we can set some window parameters.
	/// </summary>
	private readonly WorkElement rootWindow;
}
}
