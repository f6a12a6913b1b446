/*
 * Abstract base for saving a list of proxy clients into the project temp directory. The
 * constructor creates one PathConverterMemoryResolver per client, a metadata element over all the
 * clients' details and a file-system save element. DoTheWork runs every client save and forwards
 * their output, then the metadata output, into the file-system element's InputData. It then runs
 * that element and logs a save entry naming all the clients. Derived classes can queue extra
 * input, such as archive notes, before calling DoTheWork.
 */
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Project
{
	internal abstract class TeltanexLayoutMemoryResolver : PRIRORA.ProjectLib.WorkElement
	{
		private readonly WorkElement saveToFileSystemElement;

		private readonly WorkElement metadataElement;

		private List<ProxyClient> clientsToSave;

		private readonly List<PathConverterMemoryResolver> clientSaveElements = new List<PathConverterMemoryResolver>();

		/// <summary>
		/// Replacing the list after construction does not change the save or metadata elements
		/// already built; it only changes the client names in the save log entry.
		/// </summary>
		public List<ProxyClient> ClientsToSave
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

		protected TeltanexLayoutMemoryResolver(int elementId, string text, List<ProxyClient> clients, ThreadPriority? priority = null)
			: base(elementId, text, priority)
		{
			ClientsToSave = clients;
			// This must follow the ClientsToSave assignment; each client's save mode is fixed here
			// from what is on disk at construction, not when DoTheWork runs.
			CreateClientSaveElements();
			metadataElement = new CommandDesignerMemoryResolver(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, ClientsToSave.Select((ProxyClient client) => client.Details).ToList());
			saveToFileSystemElement = new TextFileTypeMemoryResolver(this, SystemFilePaths.ProjectTempDir, priority);
		}

		protected override void DoTheWork()
		{
			clientSaveElements.ForEach(delegate(PathConverterMemoryResolver element)
			{
				element.Run();
			});
			// All client saves finish before any of their output is forwarded, and the metadata
			// element runs only after them.
			clientSaveElements.ForEach(AddClientOutput);
			metadataElement.Run();
			saveToFileSystemElement.InputData.AddRange(metadataElement.OutputData);
			saveToFileSystemElement.Run();
			List<string> clientNames = ClientsToSave.Select((ProxyClient client) => client.Details.TagName).ToList();
			base.FeedbackData.Add(new ClientModificationLogData
			{
				ModificationType = Modification.Save,
				DataModificationTime = DateTime.Now,
				ModifiedClientNames = clientNames
			});
		}

		protected void AddArchiveNotes(string notes)
		{
			ArchiveNotesWrapper archiveNotesWrapper = new ArchiveNotesWrapper
			{
				Notes = new ArchiveNotes
				{
					UserEditableNotes = notes
				}
			};
			saveToFileSystemElement.InputData.Add(archiveNotesWrapper);
		}

		private void CreateClientSaveElements()
		{
			foreach (ProxyClient proxyClient in ClientsToSave)
			{
				// A client whose tag-named folder already exists in the temp dir gets a Data save;
				// a client with no such folder, for example after the temp dir was emptied, gets a
				// Full save.
				SaveRequestDataMode mode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, proxyClient.Details.TagName)) ? SaveRequestDataMode.Data : SaveRequestDataMode.Full;
				clientSaveElements.Add(new PathConverterMemoryResolver(this, "Save proxy client " + proxyClient.Details, proxyClient, mode));
			}
		}

		private void AddClientOutput(PathConverterMemoryResolver workElement)
		{
			saveToFileSystemElement.InputData.AddRange(workElement.OutputData);
		}
	}
}
