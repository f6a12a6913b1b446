/*
 * Builds the work elements for loading and saving a project, each doing its step in DoTheWork and
 * often running child elements in a fixed order. Elements pass results through shared lists: a
 * child's OutputData is copied into another element's InputData, and user-facing records go into
 * FeedbackData. SystemFilePaths.ProjectTempDir is the common folder. Loading unzips into it, and
 * saving writes every client's data and the metadata into it before copying it to the background
 * store or zipping it. The save base class builds its child elements in its constructor, so the
 * clients and their save modes are fixed when it is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Restores a saved archive into the project temp folder and then calls the inherited
    /// ReplaceGroup and CloseStream steps.
    /// </summary>
    internal class PackageEditorBuilderType : AddinTableBuilderType
    {
        /// <summary>
        /// Backing field of PathToZip.
        /// </summary>
        private string previousSession;

        public PackageEditorBuilderType( int parentName, string lastSyncObject, List<ProxyClient> nextWrapper ) : base( parentName, lastSyncObject, nextWrapper )
        {
            // Points the data directory at the same temp folder the save elements write to, so an
            // unzipped archive lands where saved data is expected.
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// Read only inside DoTheWork, so it can be assigned at any time before Run.
        /// </summary>
        public string PathToZip
        {
            get { return previousSession; }
            set { previousSession = value; }
        }

        protected override void DoTheWork()
        {
            // Passes PathToZip and DataDirectoryPath with ZipMode.Uncompress and runs
            // synchronously, so the following calls start only after this Run returns.
            var unZipWork = new ZipWorkElement( this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress );
            unZipWork.Run();

            ReplaceGroup();
            CloseStream();
        }
    }

    /// <summary>
    /// Copies a folder to the server's background store and records the resulting directory as
    /// feedback.
    /// </summary>
    internal class DialogProviderBuilderType : WorkElement
    {
        /// <summary>
        /// Folder handed to CopyToBackground, supplied as the third constructor argument.
        /// </summary>
        private readonly string activeUserData;

        public DialogProviderBuilderType( WorkElement parentName, string lastSyncObject, string nextWrapper ) : base( parentName, lastSyncObject )
        {
            activeUserData = nextWrapper;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground( activeUserData );

            // The directory is read back after the copy, not derived from the input path, so the
            // feedback reflects what the background store reports.
            DirectoryInfo dirInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            // A null result adds no feedback record and raises no error.
            if ( dirInfo != null )
            {
                FeedbackData.Add( new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath           = dirInfo.FullName,
                    ModificationTime = dirInfo.LastWriteTime,
                    IsDir            = true
                });
            }
        }
    }

    /// <summary>
    /// Loads one proxy client by building an ordered list of child work elements and running them
    /// one after another.
    /// </summary>
    internal class PageEventArgsBuilderType : PageScopeBuilderType
    {
        /// <summary>
        /// Used only to pick which binary items belong to each project item.
        /// </summary>
        private readonly ConditionTypeBuilderType outputCache;

        public PageEventArgsBuilderType( WorkElement parentName, string lastSyncObject, ProxyClient nextWrapper, ConditionTypeBuilderType containerSet ) : base( parentName, lastSyncObject, nextWrapper)
        {
            outputCache = containerSet;
        }

        /// <summary>
        /// The static trace source shares its name with many parameters in this file, so code that
        /// has such a parameter in scope must qualify it with the class name.
        /// </summary>
        static readonly SeverityTraceSource parentName                        = new SeverityTraceSource( "LoadProxyClientWorkElement", SourceLevels.Warning, useFileTarget: true, shutdownTrace: false );

        protected override void DoTheWork()
        {
            IEnumerable<WorkElement> sortedWorkElements = SortTemplate();

            // Children run strictly in list order. An exception from one Run leaves this loop, and
            // later children do not run.
            foreach ( WorkElement work in sortedWorkElements )
            {
                work.Run();
                // Each child's UserDescription is recorded after its Run returns.
                FeedbackData.Add( new WorkElementStringData { StringData = work.Info.UserDescription } );
            }
        }

        /// <summary>
        /// Builds this order: LoadStart callback, LoadProject command, one load per item, LoadEnd
        /// callback, the elements from UnregisterXmlFile, then the Start command.
        /// </summary>
        private IEnumerable<WorkElement> SortTemplate()
        {
            var stream = new List<WorkElement>();

            stream.Add(new DiskSerializerBuilderType(this, CallbackOpType.LoadStart, Proxy.Details));
            stream.Add(new ClientWorkElement(this, "Load work start for " + Proxy.Details.TagName, Proxy,

                new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadProject)));

            // Fetched once and shared by both the binary-load step and the later step, so both see
            // the same item list.
            List<ProjectItemStatusData> unloadedDependentItems = ClosePartition();

            stream.AddRange(UnregisterMemory(unloadedDependentItems));
            stream.Add(new DiskSerializerBuilderType(this, CallbackOpType.LoadEnd, Proxy.Details));


            stream.AddRange(UnregisterXmlFile(unloadedDependentItems));

            stream.Add(new ClientWorkElement(this, "Load work finish for " + Proxy.Details.TagName, Proxy,
                new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Start)));

            return stream;
        }

        /// <summary>
        /// Makes one load element per matching binary entry, or one fallback element for an item
        /// with no match.
        /// </summary>
        private IEnumerable<ClientWorkElement> UnregisterMemory(IEnumerable<ProjectItemStatusData> parentName )
        {
            var binaryItems = new List<ClientWorkElement>();

            // Filters InputData once, before the loop, so every item is matched against the same
            // snapshot of binary entries.
            List<BinaryProjectItemData> binaryData = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach ( ProjectItemStatusData item in parentName )
            {
                // Qualified because the parameter named parentName hides the static trace source
                // here.
                PageEventArgsBuilderType.parentName.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", item);
                List<BinaryProjectItemData> loadData = outputCache.AllocateTemplate( binaryData, item ).ToList();

                // An empty result, or one whose first entry is null, takes the fallback path.
                if ( loadData.FirstOrDefault() == null )
                {
                    // The item name is used both as the item name and the file name, with the
                    // client's tag attached.
                    var data = new LoadableBinaryItemData
                    {
                        ItemName = item.ItemName,
                        ItemFileName = item.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    var work = new ClientWorkElement( this, "Load item " + item.ItemName, Proxy, new LoadWorkRequest( Proxy.Details.TagName ) );
                    PageEventArgsBuilderType.parentName.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", item.ItemName);
                    work.InputData.Add( data );
                    binaryItems.Add( work );
                }
                else
                {
                    // For example, two matching entries produce two load elements, each with one
                    // entry in its InputData.
                    foreach ( var newLoadData in loadData )
                    {
                        var               work     = new ClientWorkElement( this, "Load item " + newLoadData.ItemName, Proxy, new LoadWorkRequest( Proxy.Details.TagName ) );
                        PageEventArgsBuilderType.parentName.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", newLoadData.ItemName);
                        work.InputData.Add( newLoadData );
                        binaryItems.Add( work );
                    }
                }
            }

            return binaryItems;
        }
    }

    /// <summary>
    /// Produces project metadata for a save and emits it as two wrapper objects.
    /// </summary>
    internal class ToolbarInfoBuilderType : WorkElement
    {
        private readonly string childCategory;
        private List<ProxyClientDetails> lineHeader;
        private ProjectMetadata uriMap;

        public ToolbarInfoBuilderType( WorkElement parentName, string lastSyncObject, string nextWrapper, List<ProxyClientDetails> containerSet ) : base( parentName, lastSyncObject )
        {
            childCategory = nextWrapper;
            // The caller's list is stored as is, and FindAspect adds to that same list object.
            ClientsToSave = containerSet;
        }

        public List<ProxyClientDetails> ClientsToSave
        {
            get { return lineHeader; }
            private set { lineHeader = value; }
        }

        public ProjectMetadata CreatedMetadata
        {
            get { return uriMap; }
            private set { uriMap = value; }
        }

        protected override void DoTheWork()
        {
            // The client list is merged first, so the metadata created next includes every client
            // it found.
            FindAspect();
            ToggleSolution( childCategory );
        }

        private void ToggleSolution( string parentName )
        {
            Model          mode         = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SampleRate     sampleRate   = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();


            // Stamps the current model, sample rate, fixed version numbers 5 and 0, the target
            // path, the merged clients, the local time and the software version.
            CreatedMetadata = new ProjectMetadata(mode, sampleRate)
            {
                MajorVersion = 5,
                MinorVersion       = 0,
                FullPathOnDisk     = parentName,
                SavedClients       = ClientsToSave,
                LastSavedTime      = DateTime.Now,
                SystemSoftwareVersionsStr = Singleton<PRIRORA.ProjectLib.Project>.Instance.SoftwareVersion
            };

            XmlMetadataWrapper newContent = new XmlMetadataWrapper { Metadata = CreatedMetadata };
            LegacyProjectMetadataWrapper hiddenRule = new LegacyProjectMetadataWrapper { Metadata = new ProjectInfo( parentName ) };

            // Both wrappers go to OutputData, which the save base copies into the file writer's
            // input, and to FeedbackData for reporting.
            OutputData.Add( newContent );
            OutputData.Add( hiddenRule );

            FeedbackData.Add( newContent );
            FeedbackData.Add( hiddenRule );
        }

        /// <summary>
        /// Merges clients by TagName, and the first entry seen for a tag wins. For example, if the
        /// list holds A, the server reports A and B, and the temp folder's metadata lists B and C,
        /// the result is A as given, B from the server, then C.
        /// </summary>
        private void FindAspect()
        {
            var             newClientsToSave = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata();

            foreach ( var client in newClientsToSave )
            {
                if ( !ClientsToSave.Exists( parentName => parentName.TagName == client.TagName ) )
                {
                    ClientsToSave.Add( client );
                }
            }


            // The temp-folder metadata is read only when some already exists there, so a fresh
            // folder contributes nothing.
            if ( MetadataUtils.AnyMetadataExistsInDir( SystemFilePaths.ProjectTempDir ) )
            {
                var existingMetadata = MetadataUtils.LoadMetadataFromDir( SystemFilePaths.ProjectTempDir ).SavedClients;

                foreach ( var client in existingMetadata )
                {
                    if ( !ClientsToSave.Exists( parentName => parentName.TagName == client.TagName ) )
                    {
                        ClientsToSave.Add( client );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base for saving all given clients into the temp folder, followed by metadata and a write of
    /// everything collected.
    /// </summary>
    internal abstract class DiskLayoutBuilderType : WorkElement
    {
        private readonly WorkElement windowCache;
        private readonly WorkElement lastGenerator;
        private List<ProxyClient> lineHeader;
        /// <summary>
        /// Per-client save elements, filled once by SelectLine during construction.
        /// </summary>
        readonly List<EmulatorCollectionBuilderType> urlHandle = new List<EmulatorCollectionBuilderType>();

        protected DiskLayoutBuilderType( int parentName, string lastSyncObject, List<ProxyClient> nextWrapper, Nullable<ThreadPriority> containerSet = default ) : base( parentName, lastSyncObject, containerSet )
        {
            ClientsToSave = nextWrapper;
            // Runs in the constructor, so adding clients later does not add save elements for
            // them.
            SelectLine();
            // Receives a new list of client details, so the merge in that element does not change
            // ClientsToSave.
            lastGenerator = new ToolbarInfoBuilderType( this, "Create file metadata for save", SystemFilePaths.ProjectTempDir, (from client in ClientsToSave select client.Details).ToList() );
            windowCache = new TeltanexListBuilderType( this, SystemFilePaths.ProjectTempDir, containerSet );
        }

        public List<ProxyClient> ClientsToSave
        {
            get { return lineHeader; }
            set { lineHeader = value; }
        }
        protected override void DoTheWork()
        {
            // All client saves run before any output is gathered, then the outputs are appended in
            // client order.
            urlHandle.ForEach(DisposeBookmark);
            urlHandle.ForEach(ShowMethod);

            lastGenerator.Run();
            // The metadata element must run first, because its OutputData is what gets copied into
            // the writer's input.
            windowCache.InputData.AddRange( lastGenerator.OutputData );
            windowCache.Run();

            // Uses ClientsToSave as it stands at run time. A list assigned after construction
            // changes this log, but not the save elements or the metadata.
            var clientTagNames = ClientsToSave.Select(ClearDockingPane).ToList();
            FeedbackData.Add(new ClientModificationLogData
            {
                ModificationType = Modification.Save,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = clientTagNames
            });
        }

        /// <summary>
        /// Queues user notes for writing. Subclasses call it before the base DoTheWork so the notes
        /// are written with the rest.
        /// </summary>
        protected void BatchBuildPath( string parentName )
        {
            ArchiveNotesWrapper scopeDef = new ArchiveNotesWrapper { Notes = new ArchiveNotes { UserEditableNotes = parentName } };

            windowCache.InputData.Add( scopeDef );
        }

        private void SelectLine()
        {
            foreach (ProxyClient client in ClientsToSave)
            {
                bool isDir = Directory.Exists(Path.Combine(SystemFilePaths.ProjectTempDir, client.Details.TagName));
                // A client that already has a folder in the temp directory is saved without its
                // data block, and one without a folder includes it.
                SaveRequestDataMode dataMode = isDir ? SaveRequestDataMode.NoDataBlock : SaveRequestDataMode.IncludeDataBlock;

                urlHandle.Add(new EmulatorCollectionBuilderType(this, "Save proxy client " + client.Details, client, dataMode));
            }
        }

        private static void DisposeBookmark( EmulatorCollectionBuilderType parentName )
        {
            parentName.Run();
        }

        /// <summary>
        /// Only OutputData is passed on. A save element that produces none adds nothing for the
        /// writer.
        /// </summary>
        private void ShowMethod( EmulatorCollectionBuilderType parentName )
        {
            windowCache.InputData.AddRange(parentName.OutputData);
        }

        private static string ClearDockingPane(ProxyClient parentName)
        {
            return parentName.Details.TagName;
        }
    }

    /// <summary>
    /// Saves into the temp folder, copies that folder to the background store, then calls
    /// RestoreInfo.SearchStream.
    /// </summary>
    internal class DirectoryTypeBuilderType : DiskLayoutBuilderType
    {
        private readonly DialogProviderBuilderType logCache;
        public DirectoryTypeBuilderType( int parentName, string lastSyncObject, List<ProxyClient> nextWrapper, Nullable<ThreadPriority> containerSet ) : base( parentName, lastSyncObject, nextWrapper, containerSet )
        {
            logCache = new DialogProviderBuilderType( this, "Copy to background directory", SystemFilePaths.ProjectTempDir );
        }

        protected override void DoTheWork()
        {
            BatchBuildPath(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            base.DoTheWork();

            // Runs after the base save, so the copy sees the written files.
            logCache.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.SearchStream();
        }
    }

    /// <summary>
    /// Saves into the temp folder, renames legacy client folders, then zips the folder to the path
    /// given as the third constructor argument.
    /// </summary>
    internal class ActivatorTypeBuilderType : DiskLayoutBuilderType
    {
        private static readonly SeverityTraceSource parentName             = new SeverityTraceSource( "SaveAllClientsZipWorkElement", SourceLevels.Error, useFileTarget: true, shutdownTrace: false );
        private readonly        string              colorAvailable;
        private readonly        ZipWorkElement      generatorHeader;

        public ActivatorTypeBuilderType( int parentName, string lastSyncObject, string nextWrapper, List<ProxyClient> containerSet ) : base( parentName, lastSyncObject, containerSet )
        {
            colorAvailable = nextWrapper;
            generatorHeader        = new ZipWorkElement( this, "Zip saved data to archive", colorAvailable, SystemFilePaths.ProjectTempDir, ZipMode.Compress );
        }

        protected override void DoTheWork()
        {
            BatchBuildPath( Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes );

            // The zip comment is set before the archive is built, and only when IsLiveFamily is
            // true.
            if ( Options.Options.IsLiveFamily )
            {
                generatorHeader.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();

            // Placed after the save and before zipping, so the archive holds the renamed folders.
            NavigateCondition();

            // Compresses ProjectTempDir into colorAvailable with ZipMode.Compress.
            generatorHeader.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.SearchStream();
        }

        /// <summary>
        /// Any existing folder with one of the four fixed names is renamed with a "Remote" prefix,
        /// with no other check. For example, FrontPanel1 becomes RemoteFrontPanel1.
        /// </summary>
        private void NavigateCondition()
        {
            string[] knownLegacyPatterns = new[] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
            // A failed move is logged and the save goes on; folders already moved stay moved and
            // later ones are still tried.
            foreach ( string namePattern in knownLegacyPatterns )
            {
                try
                {
                    string fullClientFolderName = Path.Combine(SystemFilePaths.ProjectTempDir, namePattern);
                    parentName.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", fullClientFolderName);

                    if (Directory.Exists(fullClientFolderName))
                    {
                        string remoteFolder = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + namePattern);
                        parentName.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", fullClientFolderName, remoteFolder);
                        // Directory.Move throws if the target already exists; the catch below logs
                        // it and the loop goes on with the next folder.
                        Directory.Move(fullClientFolderName, remoteFolder);
                    }
                }
                catch ( Exception e )
                {
                    parentName.TraceEvent( TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", e );
                }
            }
        }
    }

    /// <summary>
    /// Writes every input item that can save itself into one directory.
    /// </summary>
    internal class TeltanexListBuilderType : WorkElement
    {
        private readonly string windowDisposed;
        /// <summary>
        /// The second argument is the target directory, and the description is always the fixed
        /// text passed to the base.
        /// </summary>
        public TeltanexListBuilderType(WorkElement parentName, string lastSyncObject, Nullable<ThreadPriority> nextWrapper = default) 
            : base(parentName, "Save all client data to FS", nextWrapper)
        {
            windowDisposed = lastSyncObject;
        }

        protected override void DoTheWork()
        {
            // Creates the target on first use so item saves can assume it exists.
            if (!Directory.Exists(windowDisposed))
            {
                Directory.CreateDirectory(windowDisposed);
            }

            foreach (var data in InputData)
            {
                var dataSaver = data as IPerformsFileSystemOperations;

                // Items that do not implement IPerformsFileSystemOperations are skipped silently,
                // and the rest save in InputData order.
                if (dataSaver != null)
                {
                    dataSaver.SaveToFileSystem(windowDisposed);
                }
            }
        }
    }
}
