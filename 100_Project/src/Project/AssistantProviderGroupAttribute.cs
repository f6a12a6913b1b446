/*
 * Saves a group of proxy clients into the project temp directory and then logs which clients were
 * saved. The constructor builds one save element per client, a metadata element and a file-system
 * writer element. DoTheWork runs every client element first and passes each client's output to the
 * writer. It then adds the metadata output and runs the writer, so all data reaches disk in one
 * step. Notes queued by TestPackage are written only if they are queued before DoTheWork runs the
 * writer.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Base class for a SaveAll or SaveAllIfNeeded operation using parallel Work Group pattern.
    /// </summary>
    internal abstract class AssistantProviderGroupAttribute : WorkElement
    {
        /// <summary>
        /// Gets or sets the client proxies that will be saved. 
        /// </summary>
        public List<ProxyClient> ClientsToSave { get => clientsToSave; set => clientsToSave = value; }

        /// <summary>
        /// Filled once by CreateClientSaveElements in the constructor, in the same order as
        /// ClientsToSave.
        /// </summary>
        private readonly List<PartitionTokenGroupAttribute> clientSaveElements = new List<PartitionTokenGroupAttribute>();
        private readonly WorkElement fileSystemSaveElement;
        private readonly WorkElement metadataElement;
        private List<ProxyClient> clientsToSave;

        protected AssistantProviderGroupAttribute(int id, string description, List<ProxyClient> clients, ThreadPriority? priority = null)
            : base(id, description, priority)
        {
            // This must come first, because CreateClientSaveElements and the metadata element both
            // read ClientsToSave; a null list would throw in the constructor.
            ClientsToSave = clients;

            CreateClientSaveElements();
            // The client details are captured here, so assigning ClientsToSave later changes
            // neither the metadata nor the per-client save elements.
            metadataElement = new EditorSerializerGroupAttribute(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, ClientsToSave.Select(client => client.Details).ToList());
            fileSystemSaveElement = new XmlFileCollectionGroupAttribute(this, SystemFilePaths.ProjectTempDir, priority);
        }

        protected override void DoTheWork()
        {
            clientSaveElements.ForEach(element => element.Run());
            // Collection starts only after every client element has run, so the writer receives
            // client data in client order.
            clientSaveElements.ForEach(CollectClientOutput);

            metadataElement.Run();
            // Metadata is appended after all client output.
            fileSystemSaveElement.InputData.AddRange(metadataElement.OutputData);
            fileSystemSaveElement.Run();

            var clientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData { ModificationType = Modification.Save, DataModificationTime = DateTime.Now, ModifiedClientNames = clientNames });
        }

        protected void TestPackage(string notes)
        {
            var notesWrapper = new ArchiveNotesWrapper { Notes = new ArchiveNotes { UserEditableNotes = notes } };
            // The notes join the writer's input and are saved only if this runs before
            // fileSystemSaveElement.Run.
            fileSystemSaveElement.InputData.Add(notesWrapper);
        }

        private void CreateClientSaveElements()
        {
            foreach (var client in ClientsToSave)
            {
                // An existing folder named after the client's TagName means an earlier save
                // exists, so only an incremental save is needed; for example, a temp directory
                // holding "A" gives client "A" Incremental, while a missing folder gives
                // CompleteWithClear.
                SaveRequestDataMode saveMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName)) ? SaveRequestDataMode.Incremental : SaveRequestDataMode.CompleteWithClear;
                clientSaveElements.Add(new PartitionTokenGroupAttribute(this, "Save proxy client " + client.Details, client, saveMode));
            }
        }

        private void CollectClientOutput(PartitionTokenGroupAttribute element)
        {
            fileSystemSaveElement.InputData.AddRange(element.OutputData);
        }
    }
}
