/*
 * Loads a saved project from a directory. It reads the metadata with one of two readers and
 * rejects projects from unsupported models or with a major version above 4. It then emits the
 * metadata and one item for each client data file into OutputData. Version 1 projects take a
 * legacy path: the saved client list is replaced by two fixed local clients, their files are
 * loaded into compressing memory items, and those files are then deleted from disk. Every failure
 * detected here sets UserErrorMessage before throwing, except a missing client folder.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using LZ4;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ModelCompatibility;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.TalbeVik.Networking;
    using PRIRORA.UtilsLib;

    internal class FormDesigner : FileSerializer
    {
        private readonly string _fullPathOnDisk;

        private readonly List<ImageQueue> _clientsToSave;

        private static SeverityTraceSource _componentTrace = new SeverityTraceSource("LoadDataWorkElement", SourceLevels.Error, true, false);

        public FormDesigner(FileSerializer prevWorkElement, string directoryPath, List<ImageQueue> clientsToLoad)
            : base(prevWorkElement, "Load all client data from FS")
        {
            this._fullPathOnDisk = directoryPath;
            this._clientsToSave = clientsToLoad;
        }

        protected override void ToggleAssistant()
        {
            // A missing directory fails before any reader is created, so nothing is emitted.
            if (!Directory.Exists(this._fullPathOnDisk))
            {
                _componentTrace.TraceEvent(TraceEventType.Error, 0, "Cannot find directory {0}", this._fullPathOnDisk);
                this.UserErrorMessage = "Missing data path for load.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            var projectFile = new PackageResolver();
            var emulatorPane = new EmulatorCollectionPaneSite();
            ProjectMetadata metaData = null;

            try
            {
                // AttachAssistant chooses the reader. When it returns true the emulator pane reads
                // the directory; otherwise the package resolver does. Either way, metaData comes
                // from whichever reader loaded the directory.
                if (emulatorPane.AttachAssistant(this._fullPathOnDisk))
                {
                    ((IProjectFile)emulatorPane).LoadFromFileSystem(this._fullPathOnDisk);
                    metaData = emulatorPane.SearchServer();
                }
                else
                {
                    ((IProjectFile)projectFile).LoadFromFileSystem(this._fullPathOnDisk);
                    metaData = projectFile.SearchServer();
                }
            }
            catch (Exception e)
            {
                // Reader exceptions are logged, given a generic user message and rethrown with a
                // bare throw, which keeps the original stack trace.
                _componentTrace.TraceEvent(TraceEventType.Error, 0, "Failed to LoadFromFileSystem with {0}", e);
                this.UserErrorMessage = "Bad or incompatible Project data.";
                throw;
            }

            // Validation runs after reading but before anything is emitted, so a rejected project
            // adds nothing to OutputData or FeedbackData.
            this.AddActivator(metaData);

            var projectFileWork = new EmulatorCollectionPaneSite { Metadata = new ProjectMetadata(metaData) };

            // The metadata item goes into OutputData ahead of every client data item that follows.
            this.OutputData.Add(projectFileWork);
            this.FeedbackData.Add(projectFileWork);

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, metaData.ToLogString());

            // For example, MajorVersion 1 takes the legacy path. Any other accepted version, such
            // as 3 or 4, loads every requested client by DataName.
            if (metaData.MajorVersion == 1)
            {
                this.UpdateToolbar(metaData);
            }
            else
            {
                this.NavigateCommand(metaData);
            }
        }

        private void AddActivator(ProjectMetadata conditionStream)
        {
            // The model check runs before the version check. The current model is read only to
            // build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(conditionStream.SystemModel))
            {
                var projectModel = conditionStream.SystemModel;
                var ourModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                _componentTrace.TraceEvent(TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", projectModel, ourModel);
                this.UserErrorMessage = string.Format("Cannot load a project from {0} on {1}.", projectModel, ourModel);
                throw new InvalidDataException(string.Format("Incompatible project data model. Us {0}, data {1}.", ourModel, projectModel));
            }

            // Versions up to 4 pass, and older ones continue to the load paths. Only newer major
            // versions are refused.
            if (conditionStream.MajorVersion > 4)
            {
                _componentTrace.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", 4, conditionStream.MajorVersion);
                this.UserErrorMessage = "Cannot load a newer project version.";
                throw new InvalidDataException(
                    string.Format("Incompatible project data major version. Us {0}, data {1}", 4, conditionStream.MajorVersion));
            }
        }

        private void NavigateCommand(ProjectMetadata streamConverter)
        {
            _componentTrace.TraceEvent(TraceEventType.Information, 0, "LoadAllClientData called for '{0}'", streamConverter.FullPathOnDisk);

            foreach (var clientProxy in this._clientsToSave)
            {
                // Passing false loads plain items. Every requested client needs at least one file,
                // or ShowLine throws.
                this.ShowLine(clientProxy.Details.DataName, false);
            }
        }

        private void UpdateToolbar(ProjectMetadata conditionStream)
        {
            _componentTrace.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", conditionStream.FullPathOnDisk);
            string dataPathAvailable;
            try
            {
                // The address fills the third ClientDetails argument of both fixed clients. If the
                // main lookup throws, the fallback result is used and the load carries on.
                dataPathAvailable = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
            }
            catch (Exception e)
            {
                _componentTrace.TraceEvent(TraceEventType.Error, 0, "Cannot get MAC address with: {0}", e);
                dataPathAvailable = Singleton<HostNetworkInfo>.Instance.GetFallbackMacAddress();
            }

            // The version 1 client list is discarded and replaced by exactly two localhost
            // entries, AudioServer0 and FrontPanel0, each with count 1.
            conditionStream.SavedClients.Clear();
            conditionStream.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.MtrxMainServer, "localhost", dataPathAvailable, 1), ClientDataBehaviour.DataOriginator, "AudioServer0", "AudioServer0"));
            conditionStream.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.FpMain, "localhost", dataPathAvailable, 1), ClientDataBehaviour.DataOriginator, "FrontPanel0", "FrontPanel0"));

            foreach (var clientProxy in this._clientsToSave)
            {
                // Only these two names are loaded. Other requested clients are ignored on this
                // path, and a requested fixed client with no files throws.
                if (clientProxy.Details.DataName == "AudioServer0" || clientProxy.Details.DataName == "FrontPanel0")
                {
                    this.ShowLine(clientProxy.Details.DataName, true);
                }
            }

            // Deletion waits until every load above has finished. If a load throws, no file is
            // deleted.
            if (this._clientsToSave.Any(c => c.Details.DataName == "AudioServer0"))
            {
                this.EditDisk("AudioServer0");
            }

            if (this._clientsToSave.Any(c => c.Details.DataName == "FrontPanel0"))
            {
                this.EditDisk("FrontPanel0");
            }
        }

        private void EditDisk(string clientName)
        {
            _componentTrace.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", clientName);

            // Every file directly inside the client folder is deleted, whatever its extension, and
            // subfolders are left alone.
            var fileNames = this.QuoteDatabase(clientName);
            foreach (var fileName in fileNames)
            {
                File.Delete(fileName);
            }
        }

        private void ShowLine(string clientName, bool memory)
        {
            _componentTrace.TraceEvent(TraceEventType.Information, 0, "LoadClientData called for {0}", clientName);

            var clientFiles = this.QuoteDatabase(clientName);
            // An existing but empty client folder is treated as missing data.
            if (clientFiles.Any())
            {
                foreach (var fileName in clientFiles)
                {
                    // The item name is the file name without its extension. For example, both
                    // Preset.dat and Preset.bak map to Preset.
                    var dataName = Path.GetFileNameWithoutExtension(fileName);

                    ProjectItemData itemStateConsole;
                    if (memory)
                    {
                        var memStream = new MemoryStream();
                        // Legacy items get a MemoryStream wrapped by an LZ4 compressing stream.
                        // The stream uses standard compression (false) and a block size of 1024 *
                        // 1024 = 1,048,576 bytes.
                        var compressionStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1024 * 1024);
                        itemStateConsole = new LegacyProjectItemData(clientName, dataName)
                        {
                            MemStream = memStream,
                            CompressionStream = compressionStream
                        };
                    }
                    else
                    {
                        itemStateConsole = new ProjectItemData(clientName, dataName);
                    }

                    ((IProjectFile)itemStateConsole).LoadFromFileSystem(this._fullPathOnDisk);
                    // Items are added in the order EnumerateFiles returns them, and each item is
                    // added only after its own load succeeds.
                    this.OutputData.Add(itemStateConsole);
                }
            }
            else
            {
                this.UserErrorMessage = "Missing data for load.";
                throw new InvalidOperationException("There are no data files to load for client " + clientName);
            }
        }

        private List<string> QuoteDatabase(string clientName)
        {
            // Lists the files directly under directory/clientName. A missing client folder makes
            // EnumerateFiles throw DirectoryNotFoundException before ShowLine can set a user
            // message.
            return Directory.EnumerateFiles(Path.Combine(this._fullPathOnDisk, clientName)).ToList();
        }
    }
}
