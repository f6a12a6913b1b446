/*
 * Writes the data of a list of clients, the save metadata and any added notes into the project
 * temp directory, then records which clients were saved. The constructor builds one child element
 * per client, a metadata element and a writer element. DoTheWork runs the client elements, hands
 * their output and the metadata to the writer, and runs it. Subclasses call AddNotes before
 * base.DoTheWork so the notes reach the writer in time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using PRIRORA.UnitPluginLib;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// This <see cref="WorkElement"/> saves the data of all clients to save, together with
	/// the project metadata and notes, into the project's temporary directory.
	/// </summary>
	internal abstract class PartitionAttributeActivityQueue :
		WorkElement
	{
		private readonly List<SolutionInvokerActivityQueue> _clientWorkElements = new List<SolutionInvokerActivityQueue>();
		private readonly PaneListActivityQueue _processForZip;
		private readonly PluginInvokerActivityQueue _pluginInvokerActivityQueue;

		protected PartitionAttributeActivityQueue(int id, string comment, List<ProxyClient> clients, ThreadPriority? threadPriority = null)
			: base(id, comment,
					threadPriority)
		{
			ClientsToSave = clients;
			CreateClientWorkElements();
			_pluginInvokerActivityQueue = new PluginInvokerActivityQueue(
				this,
				"Create file metadata for save",
				SystemFilePaths.ProjectTempDir,
				ClientsToSave.Select(client => client.Details).ToList());

			_processForZip = new PaneListActivityQueue(this,
				SystemFilePaths.ProjectTempDir,
				threadPriority);
		}

		public List<ProxyClient> ClientsToSave
		{
			get;
			set;
		}

		protected override void DoTheWork()
		{
			// All client elements run before any output is collected, and their outputs are then
			// appended in list order.
			_clientWorkElements.ForEach(element => element.Run());
			_clientWorkElements.ForEach(CollectClientOutput);

			_pluginInvokerActivityQueue.Run();
			// The writer saves only items that perform file system operations, so its input must
			// be complete before it runs.
			_processForZip.InputData.AddRange(_pluginInvokerActivityQueue.OutputData);

			_processForZip.Run();
			// Names come from this list only, not from clients that the metadata step merges in
			// from the running system or from disk.
			var savedClientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
			FeedbackData.Add(new ClientModificationLogData
			{
				ModificationType = Modification.Save,
				DataModificationTime = DateTime.Now,
				ModifiedClientNames = savedClientNames
			});
		}

		protected void AddNotes(string notes)
		{
			var newWrapper = new ArchiveNotesWrapper { Notes = new ArchiveNotes { UserEditableNotes = notes } };

			// this is where the notes are added to the save file 
			_processForZip.InputData.Add(newWrapper);
		}

		#region private methods

		private void CreateClientWorkElements()
		{
			SaveRequestDataMode mode;
			foreach (ProxyClient client in ClientsToSave)
			{
				// A client whose TagName directory already exists in the temp directory gets
				// Replace, and any other client gets DoNotSave.
				if (Directory.Exists (Path.Combine (SystemFilePaths.ProjectTempDir, client.Details.TagName)))
				{
					mode = SaveRequestDataMode.Replace;
				} else
				{
					mode = SaveRequestDataMode.DoNotSave;
				}

				_clientWorkElements.Add (new SolutionInvokerActivityQueue (this, "Save proxy client " + client.Details,
					client,
					mode));
			}
		}

		private void CollectClientOutput(
			SolutionInvokerActivityQueue clientWorkElement)
		{
			_processForZip.InputData.AddRange(clientWorkElement.OutputData);
		}

		#endregion
	}
}
