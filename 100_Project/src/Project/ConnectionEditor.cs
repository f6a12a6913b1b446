/*
 * Loads a saved project from a directory. It checks that the directory exists, reads its metadata
 * with one of two loaders, and rejects data whose model or major version cannot be loaded here. It
 * then publishes metadata built from the loaded metadata to output and feedback. Next it reads
 * each client's data files from a subdirectory named after the client and adds one output item per
 * file. Major version 1 data takes a separate path: it replaces the saved client list with two
 * fixed local clients, loads only those two, and then deletes their files. Each failure sets
 * UserErrorMessage before the exception leaves UpdatePath.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Loads all client data for the supplied list of clients.
    /// Gets the FS path and loads all client data from the data directory, from files in a directory with name the have the client name.
    /// </summary>
    internal class ConnectionEditor : IconStream
    {
        private static SeverityTraceSource SystemEventTrace =
          new SeverityTraceSource("LoadDataWorkElement", SourceLevels.Error, true, false);
        private readonly string _assemblyPaths;
        /// <summary>
        /// Clients whose data is loaded; each client's Details.DataName names its subdirectory
        /// under _assemblyPaths.
        /// </summary>
        private readonly List<ControlManager> _clientInstances;

        public ConnectionEditor(
            IconStream ioAttribsAssets,
            string propTemplates,
            List<ControlManager> setStatus)
            : base(ioAttribsAssets, "Load all client data from FS")
        {
            _assemblyPaths = propTemplates;
            _clientInstances = setStatus;
        }

        /// <summary>
        /// Processes the data
        /// </summary>
        protected override void UpdatePath()
        {
            // Fails before either loader runs, so the user sees a missing-path message rather than
            // a loader error.
            if (!Directory.Exists(_assemblyPaths))
            {
                SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Cannot find directory {0}", _assemblyPaths);
                UserErrorMessage = "Missing data path for load.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            FunctionSerializer loader = new FunctionSerializer();
            OptionsEditor textLoader = new OptionsEditor();

            ProjectMetadata metadata = null;
            try
            {
                // When UncheckAction accepts the path, the text loader reads it; otherwise the
                // other loader does. The metadata always comes from whichever loader did the
                // reading.
                if (textLoader.UncheckAction(_assemblyPaths))
                {
                    ((IProjectFile)textLoader).LoadFromFileSystem(_assemblyPaths);
                    metadata = textLoader.PublishClient();
                }
                else
                {
                    ((IProjectFile)loader).LoadFromFileSystem(_assemblyPaths);
                    metadata = loader.PublishClient();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown unchanged after the user message is set, so
                // callers still see the original failure.
                SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Failed to LoadFromFileSystem with {0}", e);
                UserErrorMessage = "Bad or incompatible Project data.";
                throw;
            }

            // Validation runs before anything is published, so rejected data leaves OutputData and
            // FeedbackData untouched.
            ClearTeltanex(metadata);
            // One item, wrapping a ProjectMetadata constructed from the loaded metadata, is added
            // to both output and feedback.
            OptionsEditor loadedShowfileClientData = new OptionsEditor { Metadata = new ProjectMetadata(metadata) };
            OutputData.Add(loadedShowfileClientData);
            FeedbackData.Add(loadedShowfileClientData);

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());

            // Major version 1 takes the legacy path. Any other version up to 4 loads every client,
            // and anything above 4 has already been rejected by ClearTeltanex.
            if (metadata.MajorVersion == 1)
            {
                HideStub(metadata);
            }
            else
            {
                ShowWindow(metadata);
            }
        }

        /// <summary>
        /// Throws InvalidDataException when the saved model is not among the models this system can
        /// load from, or when the major version is above 4. For example, version 5 fails and
        /// version 4 passes. Each check sets UserErrorMessage before throwing.
        /// </summary>
        private void ClearTeltanex(ProjectMetadata metadata)
        {
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model model = metadata.SystemModel;
                // The running model is read only to fill the log and error messages.
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", model, currentModel);
                UserErrorMessage = String.Format("Cannot load a project from {0} on {1}.", model, currentModel);
                throw new InvalidDataException(
                  String.Format("Incompatible project data model. Us {0}, data {1}."
                                , currentModel, model));
            }
            if (metadata.MajorVersion > 4)
            {
                SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}",
                    4, metadata.MajorVersion);
                UserErrorMessage = "Cannot load a newer project version.";
                throw new InvalidDataException(String.Format(
                  "Incompatible project data major version. Us {0}, data {1}"
                  , 4, metadata.MajorVersion));
            }
        }

        /// <summary>
        /// Loads every client in _clientInstances in the current format. A single client without
        /// data files aborts the whole load with the exception from FindDisk.
        /// </summary>
        private void ShowWindow(ProjectMetadata metadata)
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "LoadAllClientData called for '{0}'", metadata.FullPathOnDisk);
            foreach (ControlManager client in _clientInstances)
            {
                FindDisk(client.Details.DataName, false);
            }
        }

        /// <summary>
        /// Handles major version 1 data, which is loaded through legacy items and then has its
        /// files removed.
        /// </summary>
        private void HideStub(ProjectMetadata metadata)
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", metadata.FullPathOnDisk);

            string MacOrFallback;
            // If the main address lookup throws, the error is logged and the fallback address is
            // used for both fixed clients.
            try
            {
                MacOrFallback = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
            }
            catch(Exception e)
            {
                SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Cannot get MAC address with: {0}", e);
                MacOrFallback = Singleton<HostNetworkInfo>.Instance.GetFallbackMacAddress();
            }

            // The saved client list is replaced by exactly two local entries, AudioServer0 and
            // FrontPanel0, both marked as data originators.
            metadata.SavedClients.Clear();
            metadata.SavedClients.Add(
              new ProxyClientDetails(new ClientDetails(ComponentType.AudioServer, "localhost", MacOrFallback, 1), ClientDataBehaviour.DataOriginator,
                                     "AudioServer0", "AudioServer0"));
            metadata.SavedClients.Add(
              new ProxyClientDetails(new ClientDetails(ComponentType.FrontPanel, "localhost", MacOrFallback, 1), ClientDataBehaviour.DataOriginator, "FrontPanel0", "FrontPanel0"));

            List<string> loadedClients = new List<string>();
            foreach (ControlManager pClient in _clientInstances)
            {
                // Only clients named AudioServer0 or FrontPanel0 are loaded. Other clients in the
                // list are skipped without error and keep their files.
                if (pClient.Details.DataName == "AudioServer0" || pClient.Details.DataName == "FrontPanel0")
                {
                    FindDisk(pClient.Details.DataName, true);
                    loadedClients.Add(pClient.Details.DataName);
                }
            }

            // Old files are removed after all the items are loaded. Only clients that were
            // loaded above have their files removed.
            foreach (string loadedClient in loadedClients)
            {
                ClearVersion1ClientFiles(loadedClient);
            }
        }

        /// <summary>
        /// Deletes every file directly inside the client's subdirectory; the subdirectory itself is
        /// kept.
        /// </summary>
        private void ClearVersion1ClientFiles(string clientName)
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", clientName);

            List<string> files = ProcessAssembly(clientName);
            foreach (string fileName in files)
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Adds one item per file in the client's subdirectory, named after the file without its
        /// extension. For example, a file AudioServer0/Mixer.dat yields an item named Mixer for
        /// client AudioServer0.
        /// </summary>
        private void FindDisk(string clientName, bool shouldProcess)
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "LoadClientData called for {0}", clientName);

            List<string> files = ProcessAssembly(clientName);
            if (files.Any())
            {
                foreach (string fileName in files)
                {
                    string objectName = Path.GetFileNameWithoutExtension(fileName);
                    ProjectItemData item;

                    // Legacy items get a memory stream and an LZ4 compressing stream over it,
                    // created with a 1024 * 1024 size argument, before they load.
                    if (shouldProcess)
                    {
                        MemoryStream ms = new MemoryStream();
                        LZ4.LZ4Stream ls = new LZ4.LZ4Stream(ms, CompressionMode.Compress, false, 1024 * 1024);
                        LegacyProjectItemData it = new LegacyProjectItemData(clientName, objectName);
                        it.MemStream = ms;
                        it.CompressionStream = ls;
                        item = it;
                    }
                    else
                    {
                        item = new ProjectItemData(clientName, objectName);
                    }
                    ((IProjectFile)item).LoadFromFileSystem(_assemblyPaths);
                    OutputData.Add(item);
                }
            }
            else
            {
                // An empty client subdirectory is an error here. A missing one already makes
                // Directory.EnumerateFiles throw DirectoryNotFoundException in ProcessAssembly.
                UserErrorMessage = "Missing data for load.";
                throw new InvalidOperationException("There are no data files to load for client " + clientName);
            }
        }

        /// <summary>
        /// Lists only the files directly in _assemblyPaths combined with the given name, not in
        /// nested folders. The result is materialised so the caller can test it with Any and then
        /// iterate it.
        /// </summary>
        private List<string> ProcessAssembly(string filePath)
        {
            return Directory.EnumerateFiles(System.IO.Path.Combine(_assemblyPaths, filePath)).ToList();
        }
    }
}
