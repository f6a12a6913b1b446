using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    internal abstract class CommandOptionsDriveConverter
    {
        private ProxyClientDetails proxyDetails;
        protected ProxyClientDetails ProxyDetails { get => proxyDetails; set => proxyDetails = value; }
        
        /// <summary>
        /// Returns the exact match picked by AddCommand first, then its subcommands.
        /// </summary>
        public IEnumerable<BinaryProjectItemData> SelectStandardCommands(IEnumerable<BinaryProjectItemData> projectChunk, ProjectItemStatusData element)
        {
            // Establish the required command item
            List<BinaryProjectItemData> filteredList = projectChunk.Where(data => AddCommand(data, element.ItemName)).ToList();

            // Subcommands are stored in the displayproperties under the same name as the requesting command with an extra identifier appended to it
            if (element.ItemType == ProjectItemType.PermanentIndexing)
            {
                // Any item whose name starts with the requested name counts, so "Cmd" also picks
                // up "Cmd10" as well as "Cmd_1"; an item with a null name throws here.
                List<BinaryProjectItemData> subCommands = projectChunk.Where(data => data.ItemName.StartsWith(element.ItemName) && data.ItemName != element.ItemName).ToList();
                // Natural sort keeps numbered subcommands in number order, e.g. "Cmd2" before
                // "Cmd10".
                subCommands = subCommands.OrderBy(data => data.ItemName, NaturalSortComparer.AscendingCaseSensitive).ToList();
                filteredList.AddRange(subCommands);
            }
            
            return filteredList;
        }

        protected abstract bool AddCommand(BinaryProjectItemData data, string requestedName);
    }

    internal class AssistantSiteDriveConverter : CommandOptionsDriveConverter
    {
        internal AssistantSiteDriveConverter(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        /// <summary>
        /// Matches only an item with the same name that belongs to this client's tag.
        /// </summary>
        protected override bool AddCommand(BinaryProjectItemData data, string requestedName)
        {
            // Add the selected display command and the auto-appended settings
            return data.ItemName == requestedName && data.ClientTagName == ProxyDetails.TagName;
        }
    }

    internal class AssistantServiceDriveConverter : CommandOptionsDriveConverter
    {
        internal AssistantServiceDriveConverter(ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        protected override bool AddCommand(BinaryProjectItemData data, string requestedName)
        {
            // Filter by the base standard command name - and if the data is linked to this Service,
            // as the name of the associated service is stored in the ClientTagName field
            return data.ClientTagName != null && Equals(data.ItemName, requestedName) && data.ClientTagName.Contains(ProxyDetails.Type.ToString());
        }
    }

    internal class LoadClientFromLatestWorkElement : LoadClientsFromFileWorkElement
    {
        private readonly ProxyClientDetails loadId;
        private readonly GroupStreamDriveConverter parentData;

        public LoadClientFromLatestWorkElement(int jobId, string userDescription, ProxyClient g)
            : base(jobId, userDescription, new List<ProxyClient> { g })
        {
            this.loadId = g.Details;
            parentData = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }
        private static readonly SeverityTraceSource Debugger = new SeverityTraceSource("LoadClientFromLatestWorkElement", SourceLevels.Information);

        /// <summary>
        /// Restores from saved data when ShouldRestore returns true; otherwise clears instead.
        /// InsertEmulator runs on both paths but not after an exception.
        /// </summary>
        protected override void DoTheWork()
        {
            try
            {
                ClientRestoreParameters prologPrinter = new ClientRestoreParameters(Debugger);
                // The resolver is filled in by this call and read by Restore afterwards.
                if (parentData.ShouldRestore(this.loadId, prologPrinter))
                {
                    // File existed
                    parentData.ReplacePage(this.loadId);
                    this.Restore(prologPrinter);
                }
                else
                {
                    // File didn't exist
                    ConstructStream();
                }

                parentData.InsertEmulator(this.loadId);
            }
            catch (Exception e)
            {
                Debugger.TraceEvent(TraceEventType.Error, 0, @"DoTheWork: encountered exception: {0}", e);
                throw;
            }
        }

        private void ConstructStream()
        {
            // Server project state is cleared before the clients, so the two agree once the
            // clients are empty.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();

            // So clear the project in the client as a fail-safe
            ClearClientsWorkElement cleanUnload = new ClearClientsWorkElement( this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            cleanUnload.Run();
        }

        private void Restore(ClientRestoreParameters prologPrinter)
        {
            // Establish the source of the client data being loaded
            this.LogRestoreSource(prologPrinter);

            if (prologPrinter.Source == ClientRestoreParameters.RestoreSource.zipData)
            {
                // User archives are unzipped into the shared temp folder; background data is read
                // where it already is.
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipDataArchive(prologPrinter.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = prologPrinter.CurBgndPath;
            }

            // SaveClient and ShowForm read from DataDirectoryPath, so it must be set first.
            SaveClient();
            ShowForm();
        }

        /// <summary>
        /// Logs the information source either background or user file for the UI restore.
        /// </summary>
        private void LogRestoreSource(ClientRestoreParameters prologPrinter)
        {
            string type;
            string source;
            if (prologPrinter.Source == ClientRestoreParameters.RestoreSource.background)
            {
                type = @"background";
                source = prologPrinter.CurBgndPath + @" """ + prologPrinter.CurZipDataPath + @"""";
            }
            else
            {
                type = @"user";
                source = prologPrinter.CurZipDataPath;
            }

            string logMessage = @"Restoring last " + type + " data to " + this.loadId.TagName + " from " + source +
                                " (" + prologPrinter.CurZipDataPath + ") " + this.parentData.UpdateStub(this.loadId);
            Debugger.TraceEvent(TraceEventType.Information, 0, logMessage);
        }

        private void UnzipDataArchive(string zipDataPath)
        {
            // Runs at once as a child of this element, so the files exist before SaveClient.
            ZipWorkElement unzip = new ZipWorkElement(this, "UnZip data archive", zipDataPath, DataDirectoryPath, ZipMode.Uncompress);
            unzip.Run();
        }
    }
}
