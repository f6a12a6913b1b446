using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Work Unit that loads the selected element from saved list. Selected element is saved in Studio settings.
    /// </summary>
    class PathServerLayout : NodeCollectionServerLayout
    {
        private readonly ProjectTreeServerLayout _fileTreeWork;

        private readonly ProjectTreeServerLayout _metadataWork;
        private readonly ProjectInfoServerLayout _copyToBackgroundWork;
        private readonly PRIRORA.ProjectLib.ProxyClientDetails _targetClient;

        public PathServerLayout(int jobId, string description, WindowDictionaryServerLayout sourceClient, WindowDictionaryServerLayout targetClient)
            : base(jobId, description, new System.Collections.Generic.List<WindowDictionaryServerLayout> { targetClient }, PluginDesignerServerLayout.nextPropStore)
        {
            _targetClient = targetClient.Details;
            // 1. Copy selected client and save from local config to client node.
            DataLoadWork = new DomainLoaderServerLayout(this, "Copy proxy client " + sourceClient.Details, sourceClient,
                PRIRORA.NetworkTypes.SaveRequestDataMode.ToTargetClients);
            // 2. Create client file tree
            _fileTreeWork = new ComponentAttributeServerLayout(this, Utils.PathDictionaryServerLayout.FreeLine);

            // 3. Create file metadata
            _metadataWork = new WindowHelperServerLayout(this, "Create file metadata after sync", Utils.PathDictionaryServerLayout.FreeLine,
                new System.Collections.Generic.List<PRIRORA.ProjectLib.ProxyClientDetails> { _targetClient });
            // 4. Copy to background dir
            _copyToBackgroundWork = new ProjectInfoServerLayout(this, "Copy to background dir after sync", Utils.PathDictionaryServerLayout.FreeLine);
        }

        protected override void FindVector()
        {
            DataLoadWork.BuildDirectory();

            foreach (var element in DataLoadWork.OutputData.OfType<PRIRORA.ProjectLib.BinaryProjectItemData>())
            {
                element.ClientTagName = _targetClient.TagName;
            }

            _fileTreeWork.InputData.AddRange(DataLoadWork.OutputData);
            _metadataWork.BuildDirectory();
            _fileTreeWork.InputData.AddRange(_metadataWork.OutputData);
            InsertDialog();
            _fileTreeWork.BuildDirectory();
            _copyToBackgroundWork.BuildDirectory();
        }
    }

    public abstract class WindowFactoryServerLayout : PRIRORA.ProjectLib.WorkElementData
    {
        public abstract string RemoveResource { get; }
        public abstract PRIRORA.ProjectLib.ProjectMetadata FormatDialog();
        protected WindowFactoryServerLayout()
        {
        }

        public bool TestClient(string directory)
        {
            return System.IO.File.Exists(System.IO.Path.Combine(directory, RemoveResource));
        }
    }

    public class PartitionLayoutServerLayout : WindowFactoryServerLayout, OptionsListServerLayout
    {
        private PRIRORA.ProjectLib.ProjectInfo _metadata;
        public PartitionLayoutServerLayout()
        {
        }
        public PRIRORA.ProjectLib.ProjectInfo Metadata
        {
            get
            {
                return _metadata;
            }
            set
            {
                _metadata = value;
            }
        }

        void OptionsListServerLayout.ExitPlugin(string directory)
        {
            PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.ProjectLib.ProjectInfo>.CleanAddin(Metadata, System.IO.Path.Combine(directory, RemoveResource));
        }

        void OptionsListServerLayout.BatchBuildIcon(string directory)
        {
            var path = System.IO.Path.Combine(directory, RemoveResource);
            var binder = new TextFileStreamServerLayout();
            Metadata = PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.ProjectLib.ProjectInfo>.AttachNode(path, binder);
#if !DEBUG
            System.IO.File.Delete(path);
#endif
        }

        public string ChangeGroup()
        {
            return RemoveResource;
        }
    

        public override string RemoveResource
        {
            get { return "Clients.dat"; }
        }

        public override PRIRORA.ProjectLib.ProjectMetadata FormatDialog()
        {
            if (Metadata == null)
            {
                return null;
            }

            return DeploymentTreeServerLayout.SearchPartition(Metadata);
        }

        public override string ToString()
        {
            return Metadata == null ? string.Empty : Metadata.ToString();
        }
    }

    /// <summary>
    /// Base class for WUs that load stuff to client node
    /// </summary>
    abstract class ConfigOptionsServerLayout : NodeCollectionServerLayout
    {
        private FileTableServerLayout _fileListWork;
        private readonly System.Collections.Generic.List<WindowDictionaryServerLayout> _clients;

        private string _dataDirectoryPath;



        protected ConfigOptionsServerLayout(int jobId, string description, 
            System.Collections.Generic.List<WindowDictionaryServerLayout> clients)
            : base(jobId, description, clients, PluginDesignerServerLayout.syncObjectCache)
        {
            _clients = clients;
            if (!_clients.Any())
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        protected string DataDirectoryPath
        {
            get { return _dataDirectoryPath; }
            set { _dataDirectoryPath = value; }
        }

        protected void DetachDevice()
        {
            var metadata = SortDrive();

            if (metadata.MajorVersion <= 1)
            {
                DataLoadWork = new DeviceEditorServerLayout(this, DataDirectoryPath, _clients, metadata);
            }
            else if (metadata.MajorVersion <= 4)
            {
                DataLoadWork = new OutlineEditorServerLayout(this, DataDirectoryPath, _clients, metadata);
            }
            else
            {
                DataLoadWork = new ActivityTreeServerLayout(this, DataDirectoryPath, _clients, metadata);
            }

            DataLoadWork.BuildDirectory();
        }

        private PRIRORA.ProjectLib.ProjectMetadata SortDrive()
        {
            _fileListWork = new FileTableServerLayout(this, DataDirectoryPath);
            _fileListWork.BuildDirectory();

            var metadataReader = _fileListWork.OutputData.OfType<NodeTableServerLayout>().FirstOrDefault();

            if (metadataReader == null || metadataReader.Metadata == null)
            {
                syncObjectCache.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }
            else
            {
                return metadataReader.Metadata;
            }
        }
    }

    /// <summary>
    /// Work Unit that loads client configuration, client data and drawings from either latest ZIP project config, or background folder
    /// </summary>
    internal class LineResolverServerLayout : ConfigOptionsServerLayout
    {
        private readonly PRIRORA.ProjectLib.ProxyClientDetails _client;
        private readonly bool _isLocalClient;

        private readonly ActivatorTokenServerLayout _restoreMarker = new ActivatorTokenServerLayout();
        private readonly string _restoringFilePath = System.IO.Path.Combine(Utils.PathDictionaryServerLayout.ReplaceDisk, "Restoring");



        public LineResolverServerLayout(int jobId, string description, WindowDictionaryServerLayout client)
            : base(jobId, description, new List<WindowDictionaryServerLayout> { client })
        {
            _client = client.Details;

            _isLocalClient = client.Details.IpAddress.Equals(PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.Clients.CleanAddin); 
        }
        #region Class Properties



        private string CurZipProjectPath { get; set; }
        private System.IO.DirectoryInfo BackgroundDirInfo { get; set; }

        private bool NoZipProjectToRestore { get; set; }
        private bool ZipProjectOnUsb { get; set; }
        private bool LastLoadInterrupted { get; set; }
        private bool NoBgndToRestore { get; set; }
        private bool BackgroundDataMostRecent { get; set; }


        #endregion Class Properties

        protected override void FindVector()
        {
            ClonePartition();

            bool restoreFailOption1 = NoBgndToRestore && NoZipProjectToRestore;
            bool restoreFailOption2 = NoZipProjectToRestore && ZipProjectOnUsb;
            bool useUsbForRestore = !PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.Clients.CopyEmulator();

            if (LastLoadInterrupted || restoreFailOption1 || (restoreFailOption2 && useUsbForRestore))
            {
                string failedMessage = "Cannot";
                string failedReason = "the last load was interrupted.";

                if (restoreFailOption1)
                {
                    failedReason = "there is no data to restore.";
                }

                if (restoreFailOption2 && useUsbForRestore)
                {
                    failedMessage = "Will not";
                    failedReason = "it was located on a missing USB drive.";
                }

                var traceMessage = String.Format("Not restoring data to client '{0}' as {1}", _client.TagName, failedReason);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, traceMessage);
               StatusBar.ToolboxScopeServerLayout.QuoteReference(new PRIRORA.NetworkTypes.WarningMsgEventArgs(failedMessage + " restore the previous showfile as " + failedReason, 15));
                PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.State.NavigateDialog();
                var client = new AspectProviderServerLayout(this, "Failsafe client clear", ProxyClientsForLoad, TeltanexScopeServerLayout.syncObjectCache, FunctionHelperServerLayout.syncObjectCache);
                client.BuildDirectory();

                _restoreMarker.PrintStub(_restoringFilePath);
            }
            else
            {
                if (_isLocalClient)
                {
                    _restoreMarker.DeployIcon(_restoringFilePath);
                }

                string restoreMessage = "";
                if (NoZipProjectToRestore || BackgroundDataMostRecent)
                {
                    restoreMessage = String.Format("Restoring background data to '{0}' from {1}", _client.TagName, BackgroundDirInfo.FullName);
                    // Load client from background dir
                    DataDirectoryPath = BackgroundDirInfo.FullName;
                }
                else
                {
                    restoreMessage = String.Format("Restoring data to '{0}' from {1}", _client.TagName, CurZipProjectPath);
                    // Load client from zip

                    LoadGroup();
                    // Cleanup temporary directory when after all ZIP-files have been unzipped, not here!

                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, restoreMessage);

                DetachDevice();
                InsertDialog();
                _restoreMarker.PrintStub(_restoringFilePath);
            }
        }



        private void LoadGroup()
        {
            DataDirectoryPath = Utils.PathDictionaryServerLayout.FreeLine;
            var unZipper = new ClientTableServerLayout(this, "UnZip data archive", CurZipProjectPath, DataDirectoryPath, DomainDesignerServerLayout.syncObjectCache);
            unZipper.BuildDirectory();
        }

        private void ClonePartition()
        {
            try
            {
                CurZipProjectPath = PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference;
                NoZipProjectToRestore = !System.IO.File.Exists(CurZipProjectPath);
                var drive = String.IsNullOrWhiteSpace(CurZipProjectPath) ? "c" : System.IO.Path.GetPathRoot(CurZipProjectPath)[0].ToString().ToLower();
                ZipProjectOnUsb = drive != "c" && drive != "d";
                BackgroundDirInfo = PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.Background.SortReference();
                NoBgndToRestore = BackgroundDirInfo == null;
                if (!NoBgndToRestore)
                {
                    var latestTimeStamp = System.IO.File.Exists(CurZipProjectPath) ? System.IO.File.GetLastWriteTime(CurZipProjectPath) : DateTime.MinValue;
                    BackgroundDataMostRecent = BackgroundDirInfo.LastWriteTime > latestTimeStamp;
                }
                LastLoadInterrupted = System.IO.File.Exists(_restoringFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("LoadClientFromLatestWorkElement.CreateRestoreParameters: encountered exception: {0}", e);
                throw;
            }
        }
    }
    class DomainTokenServerLayout : ConfigOptionsServerLayout
    {

        public DomainTokenServerLayout(int jobId, string description, System.Collections.Generic.List<WindowDictionaryServerLayout> clients)
            : base(jobId, description, clients)
        {
            DataDirectoryPath = Utils.PathDictionaryServerLayout.FreeLine;
        }

        /// <summary>
        /// Full path to zipped project data
        /// </summary>
        public string PathToZip { get; set; }

        protected override void FindVector()
        {
            // 1. UnZip requested(=final) project, extract metadata file
            var build = new ClientTableServerLayout(this, "UnZip data archive", PathToZip, DataDirectoryPath, DomainDesignerServerLayout.syncObjectCache);
            
            build.BuildDirectory();

            // 2. Read metadata to determine loading path
            DetachDevice();
            InsertDialog();
        }
    }

    /// <summary>
    /// Service to restore a client from tagname
    /// </summary>
    public class PaneServiceServerLayout : DialogManagerServerLayout
    {
        private void ClearMenu()
        {
            if (TargetProxies.Count != 1) throw new InvalidOperationException("Can only restore one client!");
            var client = TargetProxies.FirstOrDefault();

            MainWorkElement = new LineResolverServerLayout(JobId, Description, client);
            ErrorRecoveryWorkElement = new ReferenceSiteServerLayout(JobId, "Clear after restore error", TargetProxies);
            CancelRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy cancel work");
        }
    }

    /// <summary>
    /// Opens the archiver dialog to save the specified clients
    /// </summary>
    public class IconFactoryServerLayout : DialogManagerServerLayout
    {
        public IconFactoryServerLayout(System.Threading.ThreadPriority? priority = null)
            : base("Save to background", PRIRORA.UtilsLib.Singleton<StubProviderServerLayout>.Instance.Server.Clients.InsertSymbol(), priority)
        {
            ShowXmlFile = false;
            EditDrive = true;
            ClearMenu();
            ChangeGroup();
        }

        private void ClearMenu()
        {
            MainWorkElement = new TextFileStackServerLayout(JobId, Description, TargetProxies, Priority);
            ErrorRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy cancel work");
        }
    }

    /// <summary>
    /// Event that is throwns when event needs to be saved, some mechanism must listen to queue to ensure one save location is not being writing multiple times at once.
    /// </summary>
    public class DriveLoaderServerLayout : EventArgs
    {
        private PRIRORA.NetworkTypes.SaveStatus _saveStatus;

        public DriveLoaderServerLayout()
        {
        }
        public PRIRORA.NetworkTypes.SaveStatus CurrentSaveStatus
        {
            get
            {
                return _saveStatus;
            }
            set
            {
                _saveStatus = value;
            }
        }
    }
}
