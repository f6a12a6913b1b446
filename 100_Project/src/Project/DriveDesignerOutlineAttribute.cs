/*
 * Saves a set of proxy clients into the project temp directory. The constructor builds one save
 * element per client, a metadata element given every client's details, and a file-system writer.
 * When run, every client save runs first. Their output and then the metadata output are appended
 * to the writer's input, the writer stores it all, and a save entry naming the clients is added to
 * feedback.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    internal abstract class DriveDesignerOutlineAttribute : WorkElement
    {
        private readonly WorkElement fileSystemElement;
        private readonly WorkElement metadataElement;
        private List<ProxyClient> clientsToSave;
        private readonly List<GroupCollectionOutlineAttribute> saveClientElements = new List<GroupCollectionOutlineAttribute>();

        protected DriveDesignerOutlineAttribute(int id, string description, List<ProxyClient> clients, ThreadPriority? priority = null) : base(id, description, priority)
        {
            // Must be set before CreateSaveClientElements and the metadata element, which both
            // read it; replacing it later changes only the names logged by DoTheWork.
            ClientsToSave = clients;
            CreateSaveClientElements();
            metadataElement = new MenuItemSerializerOutlineAttribute(this, "Create file metadata for save",
                SystemFilePaths.ProjectTempDir,
                ClientsToSave.Select(client => client.Details).ToList());

            fileSystemElement = new XmlFileContextOutlineAttribute(this, SystemFilePaths.ProjectTempDir, priority);
        }

        public List<ProxyClient> ClientsToSave
        {
            get => clientsToSave;
            set => clientsToSave = value;
        }

        protected override void DoTheWork()
        {
            saveClientElements.ForEach(element => element.Run());
            // Collection waits until every client save has run, so the writer's input holds any
            // queued notes first, then client data in client order, then metadata.
            saveClientElements.ForEach(CollectOutputData);
            metadataElement.Run();

            fileSystemElement.InputData.AddRange(metadataElement.OutputData);
            fileSystemElement.Run();

            List<string> clientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData {ModificationType = Modification.Save, DataModificationTime = System.DateTime.Now, ModifiedClientNames = clientNames });
        }

        /// <summary>
        /// Only notes added before DoTheWork reaches the writer get saved, because the writer runs
        /// once inside DoTheWork.
        /// </summary>
        protected void AddProjectNotes(string notes)
        {
            ArchiveNotesWrapper wrapper = new ArchiveNotesWrapper { Notes =  new ArchiveNotes { UserEditableNotes = notes }};
            fileSystemElement.InputData.Add(wrapper);
        }
        private void CreateSaveClientElements()
        {
            foreach (ProxyClient client in ClientsToSave)
            {
                // A per-client folder already in the temp dir, e.g. TempDir/ClientA, makes that
                // client's save continue; otherwise it starts afresh.
                SaveRequestDataMode mode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName))
                    ? SaveRequestDataMode.Continue
                    : SaveRequestDataMode.Start;

                saveClientElements.Add(new GroupCollectionOutlineAttribute(this,
                    $"Save proxy client {client.Details}", client, mode));
            }
        }
        private void CollectOutputData(GroupCollectionOutlineAttribute element)
        {
            fileSystemElement.InputData.AddRange(element.OutputData);
        }

    }
}
