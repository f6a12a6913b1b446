/*
 * Shared save sequence for a set of proxy clients. The constructor creates one
 * SaveProxyClientWorkElement per client, a metadata element and a save-to-file-system element, all
 * aimed at the project temp directory. DoTheWork runs every client element, feeds their outputs
 * and then the metadata output into the file-system element, runs it, and logs a save entry naming
 * the clients. Subclasses can add more file-system input with AddProjectNotes, but only before
 * they call the base DoTheWork.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class SaveAllClientsWorkElementBase : WorkElement
    {
        private readonly WorkElement saveToFsElement;
        private readonly WorkElement metadataElement;
        private List<ProxyClient> clientsToSave;

        /// <summary>
        /// Built once in the constructor from ClientsToSave. Replacing ClientsToSave later changes
        /// the names in the log entry, not which clients are saved.
        /// </summary>
        private readonly List<SaveProxyClientWorkElement> clientElements =
            new List<SaveProxyClientWorkElement>();

        protected SaveAllClientsWorkElementBase(int id,
            string description,
            List<ProxyClient> clients,
            ThreadPriority? priority = null)
            : base(id,
                description,
                priority)
        {
            ClientsToSave = clients;

            CreateClientElements();

            // Receives a new list of details, so clients the metadata element adds do not change
            // ClientsToSave.
            metadataElement = new CreateMetadataWorkElement(this,
                "Create file metadata for save",
                SystemFilePaths.ProjectTempDir,
                ClientsToSave.Select(c => c.Details).ToList());

            saveToFsElement = new SaveAllClientDataToFsWorkElement(this,
                SystemFilePaths.ProjectTempDir,
                priority);
        }

        public List<ProxyClient> ClientsToSave
        {
            get { return clientsToSave; }
            set { clientsToSave = value; }
        }

        protected override void DoTheWork()
        {
            // All clients finish saving before any output is collected. Their output then enters
            // the file-system input ahead of the metadata.
            clientElements.ForEach(c => c.Run());
            clientElements.ForEach(CollectClientOutput);

            metadataElement.Run();
            saveToFsElement.InputData.AddRange(metadataElement.OutputData);
            saveToFsElement.Run();

            List<string> clientNames = ClientsToSave.Select(c => c.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = clientNames
            });
        }

        protected void AddProjectNotes(string notes)
        {
            ArchiveNotesWrapper notesWrapper = new ArchiveNotesWrapper
            {
                Notes = new ArchiveNotes
                {
                    UserEditableNotes = notes
                }
            };

            saveToFsElement.InputData.Add(notesWrapper);
        }

        private void CreateClientElements()
        {
            foreach (ProxyClient client in ClientsToSave)
            {
                // A client with a folder named after its TagName already in the temp directory is
                // saved in SaveModified mode, and any other client in SaveUnmodified mode.
                SaveRequestDataMode saveMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir,
                    client.Details.TagName))
                    ? SaveRequestDataMode.SaveModified
                    : SaveRequestDataMode.SaveUnmodified;


                clientElements.Add(new SaveProxyClientWorkElement(this,
                    $"Save proxy client {client.Details}",
                    client,
                    saveMode));
            }
        }

        private void CollectClientOutput(SaveProxyClientWorkElement clientElement)
        {
            saveToFsElement.InputData.AddRange(clientElement.OutputData);
        }
    }
}
