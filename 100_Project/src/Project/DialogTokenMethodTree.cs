/*
 * Base for saving a set of proxy clients. The constructor creates one DomainAttributeMethodTree
 * per client, plus a metadata element and a file-system save element, all aimed at the project
 * temp directory. DoTheWork runs every client save, collects the clients' outputs and then the
 * metadata output into the file-save element's input, and runs that element. It then logs a Save
 * modification naming all clients. Subclasses can call OrderDomain before base.DoTheWork to add
 * notes to the same input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    internal abstract class DialogTokenMethodTree : WorkElement
    {
        private readonly WorkElement fileSaveElement;

        private readonly WorkElement metadataElement;

        private readonly List<DomainAttributeMethodTree> clientSaveElements = new List<DomainAttributeMethodTree>();

        /// <summary>
        /// This is read in the constructor to build the save and metadata elements. Changing it
        /// afterwards only changes the client names logged in DoTheWork, not which clients are
        /// saved.
        /// </summary>
        public List<ProxyClient> ClientsToSave { get; set; }

        protected DialogTokenMethodTree(int id, string description, List<ProxyClient> clients, ThreadPriority? priority = null)
          : base(id, description, priority)
        {
            this.ClientsToSave = clients;
            CreateClientSaveElements();
            this.metadataElement = new TreeNodeFactoryMethodTree(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, (IList<ProxyClientDetails>) this.ClientsToSave.Select<ProxyClient, ProxyClientDetails>((System.Func<ProxyClient, ProxyClientDetails>) (client => client.Details)).ToList<ProxyClientDetails>());
            this.fileSaveElement = (WorkElement) new ActionTokenMethodTree(this, SystemFilePaths.ProjectTempDir, priority);
        }

        protected override void DoTheWork()
        {
            // All client saves run before any output is collected, and their outputs are then
            // appended in client order.
            this.clientSaveElements.ForEach((System.Action<DomainAttributeMethodTree>) (element => element.Run()));
            this.clientSaveElements.ForEach(new System.Action<DomainAttributeMethodTree>(CollectClientOutput));
            this.metadataElement.Run();
            // If OrderDomain was called first, the file-save input holds the notes, then the
            // client outputs, then the metadata.
            this.fileSaveElement.InputData.AddRange((IEnumerable<WorkElementData>) this.metadataElement.OutputData);
            this.fileSaveElement.Run();
            List<string> clientNames = this.ClientsToSave.Select<ProxyClient, string>((System.Func<ProxyClient, string>) (client => client.Details.TagName)).ToList<string>();
            this.FeedbackData.Add((WorkElementData) new ClientModificationLogData()
            {
                ModificationType = Modification.Save,
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = clientNames
            });
        }

        protected void OrderDomain(string notes)
        {
            ArchiveNotesWrapper wrapper = new ArchiveNotesWrapper()
            {
                Notes = new ArchiveNotes()
                {
                    UserEditableNotes = notes
                }
            };
            this.fileSaveElement.InputData.Add((WorkElementData) wrapper);
        }

        private void CreateClientSaveElements()
        {
            foreach (ProxyClient client in (IEnumerable<ProxyClient>) this.ClientsToSave)
            {
                // A client whose tag-named folder already exists in the temp directory is saved in
                // append mode, otherwise in create mode. This check is made once, at construction,
                // not at run time.
                SaveRequestDataMode mode = System.IO.Directory.Exists(System.IO.Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName)) ? SaveRequestDataMode.AppendClients : SaveRequestDataMode.CreateClients;
                this.clientSaveElements.Add(new DomainAttributeMethodTree(this, "Save proxy client " + (object) client.Details, client, mode));
            }
        }

        private void CollectClientOutput(DomainAttributeMethodTree element)
        {
            this.fileSaveElement.InputData.AddRange((IEnumerable<WorkElementData>) element.OutputData);
        }
    }
}
