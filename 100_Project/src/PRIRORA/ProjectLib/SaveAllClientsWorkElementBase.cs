/*
 * Runs a multi-stage save that both the zip and the background variants use. The constructor
 * creates one SaveProxyClientWorkElement per client, a metadata element and a file-system writer.
 * DoTheWork runs every client element and pools their output into the writer's input. It then adds
 * the metadata output, runs the writer and logs a Save entry that names the clients. Subclasses
 * add extra input through AddProjectNotes before they call base.DoTheWork.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using Directory = System.IO.Directory;
using ThreadPriority = System.Threading.ThreadPriority;
using SaveRequestDataMode = PRIRORA.NetworkTypes.SaveRequestDataMode;

namespace PRIRORA.ProjectLib {
    internal abstract class SaveAllClientsWorkElementBase : WorkElement {
        private readonly WorkElement outputCollection;
        private readonly WorkElement syncObject;
        /// <summary>
        /// Holds one element per entry of ClientsToSave, in list order. CreateClientElements fills
        /// it once, in the constructor.
        /// </summary>
        private readonly List<SaveProxyClientWorkElement> generatorDisposed = new List<SaveProxyClientWorkElement>();
        private List<ProxyClient> parentGenerator;

        protected SaveAllClientsWorkElementBase(int nameToken, string reasonCount, List<ProxyClient> syncObjectLength, ThreadPriority? activeKeywords = null)
        : base(nameToken, reasonCount, activeKeywords) {
            // ClientsToSave must be set before CreateClientElements, which iterates it. Each
            // client's save mode is therefore fixed at construction time, not when the work runs.
            ClientsToSave = syncObjectLength;
            CreateClientElements();
            // ToList gives the metadata element its own new list, so clients it adds later do not
            // change ClientsToSave.
            syncObject = new SaveProjectWorkElement(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir,
            ClientsToSave.Select(proxy => proxy.Details).ToList());
            outputCollection = new SaveAllClientDataToFsWorkElement(this, SystemFilePaths.ProjectTempDir, activeKeywords);
        }

        public List<ProxyClient> ClientsToSave {
            get { return parentGenerator; }
            set { parentGenerator = value; }
        }

        protected override void DoTheWork() {
            // Every client element is run before any of their output is collected.
            generatorDisposed.ForEach(group => group.Run());
            generatorDisposed.ForEach(CollectClientOutput);
            syncObject.Run();
            // Metadata items come after any notes and all client items, so the writer saves them
            // last.
            outputCollection.InputData.AddRange(syncObject.OutputData);
            outputCollection.Run();
            // The logged names come only from ClientsToSave, not from clients that the metadata
            // element added.
            var names = ClientsToSave.Select(proxy => proxy.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData {
                ModificationType = Modification.Save,
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = names
            });
        }

        /// <summary>
        /// Call this before base.DoTheWork so that the note is already in the writer's input when
        /// the writer runs.
        /// </summary>
        protected void AddProjectNotes(string nameToken) {
            var thatWorkElement = new ArchiveNotesWrapper { Notes = new ArchiveNotes { UserEditableNotes = nameToken} };
            outputCollection.InputData.Add(thatWorkElement);
        }

        private void CreateClientElements() {
            foreach(var workElement in ClientsToSave) {
                // A client that already has a folder in the temp dir gets a changed-data save. A
                // client without one gets a full save.
                var saveRequestDataMode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, workElement.Details.TagName))
                ? SaveRequestDataMode.SaveOnlyChangedData
                : SaveRequestDataMode.SaveData;
                generatorDisposed.Add(new SaveProxyClientWorkElement(this, "Save proxy client " + workElement.Details?.ToString(),
                workElement, saveRequestDataMode));
            }
        }

        private void CollectClientOutput(SaveProxyClientWorkElement nameToken) {
            outputCollection.InputData.AddRange(nameToken.OutputData);
        }
    }
}
