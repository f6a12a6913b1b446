/*
 * Builds and runs the save and stop pipelines for proxy clients as trees of WorkElement steps.
 * IconAttributeSymbolSite runs one AssistantSerializerSymbolSite per client and pools their
 * output, file metadata and any archive notes into a WindowTypeSymbolSite, which writes everything
 * under the project temp directory before a save entry is logged. PluginCollectionSymbolSite wraps
 * that save with project notes, legacy directory renames and zipping.
 * AssistantSerializerSymbolSite asks a client for item statuses, sorts the items into delete, save
 * and fresh-save groups, and runs the resulting requests between start and end callbacks.
 * EmulatorDesignerSymbolSite runs one fixed sequence of stop, clear and mode requests for a single
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base for saving a set of clients. The child save elements and the metadata element are built
    /// in the constructor from the client list passed in, so they keep that list even if
    /// ClientsToSave is replaced later. Such a replacement only changes the names reported in the
    /// feedback log.
    /// </summary>
    internal abstract class IconAttributeSymbolSite : WorkElement
    {
        /// <summary>
        /// One save element per client, in client order, filled by CreateClientSaveElements.
        /// </summary>
        private readonly List<AssistantSerializerSymbolSite> clientSaveElements = new List<AssistantSerializerSymbolSite>();
        /// <summary>
        /// The final writer. Its InputData gathers client output, metadata and any notes, so it
        /// must not run until all of them have been added.
        /// </summary>
        private readonly WorkElement saveToFileSystemElement;
        private readonly WorkElement metadataElement;

        private List<ProxyClient> clientsToSave;

        protected IconAttributeSymbolSite(int id, string description, List<ProxyClient> clients, ThreadPriority? threadPriority = null)
            : base(id, description, threadPriority)
        {
            // Assigned before CreateClientSaveElements and the metadata element are created,
            // because both read ClientsToSave.
            ClientsToSave = clients;
            CreateClientSaveElements();
            metadataElement = new TeltanexTableSymbolSite(this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, ClientsToSave.Select(client => client.Details).ToList());
            saveToFileSystemElement = new WindowTypeSymbolSite(this, SystemFilePaths.ProjectTempDir, threadPriority);
        }

        public List<ProxyClient> ClientsToSave
        {
            get => clientsToSave;

            set => clientsToSave = value;
        }

        /// <summary>
        /// Steps run strictly in sequence. Every client save finishes before any output is
        /// collected, and metadata is built after the client saves. The writer therefore receives
        /// any notes queued earlier through ViewDeployment, then client data, then metadata. With
        /// an empty client list no client is saved, but metadata and the writer still run and a log
        /// entry with an empty name list is added.
        /// </summary>
        protected override void DoTheWork()
        {
            clientSaveElements.ForEach(element => element.Run());

            clientSaveElements.ForEach(CollectClientOutput);

            metadataElement.Run();
            saveToFileSystemElement.InputData.AddRange(metadataElement.OutputData);

            saveToFileSystemElement.Run();

            var clientNames = ClientsToSave.Select(client => client.Details.TagName).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = clientNames,
            });
        }

        /// <summary>
        /// Queues user notes for the file system writer. It only takes effect if called before
        /// DoTheWork runs the writer, as PluginCollectionSymbolSite does.
        /// </summary>
        protected void ViewDeployment(string notes)
        {
            var notesWrapper = new ArchiveNotesWrapper
            {
                Notes = new ArchiveNotes
                {
                    UserEditableNotes = notes,
                },
            };

            saveToFileSystemElement.InputData.Add(notesWrapper);
        }

        private void CreateClientSaveElements()
        {
            foreach (var client in ClientsToSave)
            {
                // Example: for tag name A, if ProjectTempDir/A already exists the client is saved
                // with DeleteAndSave, otherwise with SaveIfNewer. This mode later drives item
                // classification and ShouldSave.
                var mode = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName)) ? SaveRequestDataMode.DeleteAndSave : SaveRequestDataMode.SaveIfNewer;
                var saveElement = new AssistantSerializerSymbolSite(this, "Save proxy client " + client.Details, client, mode);
                clientSaveElements.Add(saveElement);
            }
        }

        private void CollectClientOutput(AssistantSerializerSymbolSite saveElement)
        {
            saveToFileSystemElement.InputData.AddRange(saveElement.OutputData);
        }
    }

    /// <summary>
    /// Saves all clients, then packs the project temp directory into the archive at archivePath.
    /// </summary>
    internal class PluginCollectionSymbolSite : IconAttributeSymbolSite
    {
        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public PluginCollectionSymbolSite(int id, string description, string archivePath, List<ProxyClient> clients)
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new ZipWorkElement(this, "Zip saved data to archive", this.archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        /// <summary>
        /// With the level set to Error, the Information events below are filtered out unless the
        /// level is raised elsewhere. Only the Error event from the catch block passes.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        /// <summary>
        /// Order matters here. Notes must be queued before base.DoTheWork runs the writer. The
        /// legacy renames must happen after the files are written but before zipping, so that the
        /// archive holds the renamed directories. UnregisterXmlFile on the server's restore info is
        /// called last, after the zip has run.
        /// </summary>
        protected override void DoTheWork()
        {
            this.ViewDeployment(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            if (Options.Options.IsLiveFamily)
            {
                // A compatibility warning is stored as the archive comment only for the live
                // family.
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();

            this.MoveLegacyDirectories();

            zipElement.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.UnregisterXmlFile();
        }

        /// <summary>
        /// Renames each of the four listed temp subdirectories that exists to the same name
        /// prefixed with Remote. For example, FrontPanel1 becomes RemoteFrontPanel1. Names with no
        /// directory are skipped.
        /// </summary>
        private void MoveLegacyDirectories()
        {
            try
            {
                var directoryNames = new[]
                {
                    "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2",
                };

                foreach (var directoryName in directoryNames)
                {
                    var sourcePath = Path.Combine(SystemFilePaths.ProjectTempDir, directoryName);
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", sourcePath);

                    if (!Directory.Exists(sourcePath))
                    {
                        continue;
                    }

                    var targetPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + directoryName);
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", sourcePath, targetPath);
                    Directory.Move(sourcePath, targetPath);
                }
            }
            catch (Exception ex)
            {
                // The try wraps the whole loop. If one move fails, for example because the target
                // already exists, the remaining names are left unmoved and the exception is only
                // traced, never rethrown.
                Tracer.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", ex);
            }
        }
    }

    /// <summary>
    /// Writes every input item that implements IPerformsFileSystemOperations into directory,
    /// creating the directory first. Other items and null entries are skipped without error.
    /// </summary>
    internal class WindowTypeSymbolSite : WorkElement
    {
        private readonly string directory;

        public WindowTypeSymbolSite(WorkElement parent, string directory, ThreadPriority? threadPriority = null)
            : base(parent, "Save all client data to FS", threadPriority)
        {
            this.directory = directory;
        }

        protected override void DoTheWork()
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            foreach (var data in InputData)
            {
                (data as IPerformsFileSystemOperations)?.SaveToFileSystem(directory);
            }
        }
    }

    /// <summary>
    /// Saves one client. It queries item statuses, classifies them, then runs a queue of client
    /// requests and collects their output for the file system writer.
    /// </summary>
    internal class AssistantSerializerSymbolSite : WorkElement
    {
        private readonly ProxyClient client;
        private readonly SaveRequestDataMode saveMode;
        private readonly string tempDir;

        private readonly List<ProjectItemStatusData> itemsToSave = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemStatusData> itemsToSaveFresh = new List<ProjectItemStatusData>();
        private readonly List<ProjectItemFileData> filesToDelete = new List<ProjectItemFileData>();
        /// <summary>
        /// Ordered queue run by DoTheWork. The helper steps append to it in the order they are
        /// called.
        /// </summary>
        private readonly List<WorkElement> workElements = new List<WorkElement>();

        private IEnumerable<ProjectItemStatusData> itemStatuses;

        public AssistantSerializerSymbolSite(WorkElement parent, string description, ProxyClient client, SaveRequestDataMode saveMode)
            : base(parent, description)
        {
            this.client = client;
            this.saveMode = saveMode;
            tempDir = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// The queue is: SaveStart callback, Restarting mode, normal saves, fresh saves, SaveEnd
        /// callback, Disconnecting mode. The status query in ClassifyItems and the temp file
        /// deletions run immediately while the queue is being built, so both happen before the
        /// Restarting request is sent.
        /// </summary>
        protected override void DoTheWork()
        {
            workElements.Add(new QueueAttributeSymbolSite(this, CallbackOpType.SaveStart, client.Details));
            workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Restarting)));

            this.ClassifyItems();
            this.AddSaveElements();
            this.AddFreshSaveElements();
            this.DeleteModifiedFiles();

            workElements.Add(new QueueAttributeSymbolSite(this, CallbackOpType.SaveEnd, client.Details));
            workElements.Add(new ClientWorkElement(this, client, new CommandModeWorkRequest(client.Details.TagName, CommandMode.Disconnecting)));

            foreach (var element in workElements)
            {
                element.Run();

                // Each output item is cast with as to BinaryProjectItemData before it is added.
                // Each element's user description is also appended to the feedback.
                foreach (var data in element.OutputData)
                {
                    var binaryData = data as BinaryProjectItemData;
                    OutputData.Add(binaryData);
                }

                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = element.Info.UserDescription,
                });
            }
        }

        private void AddSaveElements()
        {
            foreach (var item in itemsToSave)
            {
                var element = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, saveMode));
                workElements.Add(element);
            }
        }

        /// <summary>
        /// Fresh saves always use SaveIfNewer, whatever saveMode this element was given.
        /// </summary>
        private void AddFreshSaveElements()
        {
            foreach (var item in itemsToSaveFresh)
            {
                var element = new ClientWorkElement(this, client, new SaveWorkRequest(item.ItemName, client.Details.TagName, SaveRequestDataMode.SaveIfNewer));
                workElements.Add(element);
            }
        }

        /// <summary>
        /// Deletes from the temp directory the file of each item classified for deletion. It logs
        /// the full path and the time of each deletion.
        /// </summary>
        private void DeleteModifiedFiles()
        {
            foreach (var file in filesToDelete)
            {
                file.DeleteInFileSystem(tempDir);
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.DeletionInTempDir,
                    ModificationTime = DateTime.Now,
                    FsPath = file.GetFullPath(tempDir),
                });
            }
        }

        /// <summary>
        /// Checks run in priority order. A modified item is deleted and not queued for saving,
        /// unless saveMode is SaveDefaultShow. Otherwise an item missing on the client or absent
        /// from the temp directory is saved fresh. Otherwise ShouldSave decides. Example: with
        /// DeleteAndSave, an unmodified item whose file exists in the temp directory ends up in
        /// itemsToSave.
        /// </summary>
        private void ClassifyItems()
        {
            itemStatuses = GetItemsStatus();

            foreach (var item in itemStatuses)
            {
                var file = new ProjectItemFileData
                {
                    ClientTagName = client.Details.TagName,
                    ItemFileName = item.ItemName
                };

                // Existence is checked under tempDir, using the client tag name and the item name.
                var existsInFileSystem = file.ExistsInFileSystem(tempDir);

                if (item.ModStatus == ModificationStatus.ExistsButModified && saveMode != SaveRequestDataMode.SaveDefaultShow)
                {
                    filesToDelete.Add(file);
                }
                else if (item.ModStatus == ModificationStatus.DoesNotExist || !existsInFileSystem)
                {
                    itemsToSaveFresh.Add(item);
                }
                else if (ShouldSave(item))
                {
                    itemsToSave.Add(item);
                }
            }
        }

        private IEnumerable<ProjectItemStatusData> GetItemsStatus()
        {
            // SaveDefaultShow asks the client for default show items; every other mode asks only
            // for store items.
            var getMode = saveMode == SaveRequestDataMode.SaveDefaultShow ? ItemsGetMode.GetDefaultShowItems : ItemsGetMode.GetOnlyStoreItems;

            var element = new ClientWorkElement(this, client, new GetItemsStatusWorkRequest(client.Details.TagName, getMode));
            element.Run();

            // Only the ProjectItemStatusData entries of the element's output are kept.
            return element.OutputData.OfType<ProjectItemStatusData>();
        }

        /// <summary>
        /// With DeleteAndSave, only unmodified items are saved. In other modes, anything that is
        /// not ExistsButModified is saved. Items coming from ClassifyItems can only be
        /// ExistsButModified here when saveMode is SaveDefaultShow.
        /// </summary>
        private bool ShouldSave(ProjectItemStatusData item)
        {
            if (saveMode == SaveRequestDataMode.DeleteAndSave)
            {
                return item.ModStatus == ModificationStatus.ExistsAndIsUnmodified;
            }

            return !(item.ModStatus == ModificationStatus.ExistsButModified);
        }
    }

    /// <summary>
    /// Stops one proxy by running a built list of requests in order and reporting each element's
    /// user description as feedback. No element output is collected.
    /// </summary>
    internal class EmulatorDesignerSymbolSite : ActivatorTokenSymbolSite
    {
        private readonly ClearWaitBehaviour waitBehaviour;

        public EmulatorDesignerSymbolSite(WorkElement parent, string description, ProxyClient proxy, ClearWaitBehaviour waitBehaviour)
            : base(parent, description, proxy)
        {
            this.waitBehaviour = waitBehaviour;
        }

        protected override void DoTheWork()
        {
            foreach (var element in CreateStopElements())
            {
                element.Run();

                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = element.Info.UserDescription,
                });
            }
        }

        /// <summary>
        /// waitBehaviour selects the whole shape of the list. With WaitForAsyncTasks it is:
        /// StopStart callback, StartingFromRam, interactive GC mode, clear requests, StopSucceeded
        /// callback, the ConnectEmulator elements, low latency GC mode, Disconnecting. Otherwise it
        /// is: StopEnd, StartingFromRam, clear requests, StopFailed, Disconnecting.
        /// </summary>
        private IEnumerable<WorkElement> CreateStopElements()
        {
            var elements = new List<WorkElement>();
            var waitForAsyncTasks = waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            var opType = waitForAsyncTasks ? CallbackOpType.StopStart : CallbackOpType.StopEnd;

            elements.Add(new QueueAttributeSymbolSite(this, opType, Proxy.Details));
            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.StartingFromRam)));
            if (waitForAsyncTasks)
            {
                elements.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }

            // FreeEmulator is called while the list is being built, before any queued element
            // runs. The same items object then feeds both the clear requests and ConnectEmulator.
            var items = FreeEmulator();
            items.Reverse();

            elements.AddRange(CreateClearElements(items));

            opType = waitForAsyncTasks ? CallbackOpType.StopSucceeded : CallbackOpType.StopFailed;
            elements.Add(new QueueAttributeSymbolSite(this, opType, Proxy.Details));

            if (waitForAsyncTasks)
            {
                elements.AddRange(ConnectEmulator(items));
                elements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }

            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Disconnecting)));

            return elements;
        }

        /// <summary>
        /// ToList builds every clear element right away, one per item, in the order of items.
        /// </summary>
        private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateClearElement).ToList();
        }

        private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
