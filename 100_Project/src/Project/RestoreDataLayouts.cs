/*
 * Restores a single client's data from one of two sources: a saved project archive or a background
 * data directory. CreateRestoreParameters first records which sources exist, which is newer and
 * whether a marker file remains from an earlier run. ToggleAssistant then uses that state to
 * choose one of two paths. On abort it warns and clears the client. Otherwise it points
 * DataDirectoryPath at the chosen source, unzipping if needed, and hands it to the shared
 * EditAssembly load step. Calls on the marker file are placed around both paths.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Shared base for the load jobs: the subclasses here set DataDirectoryPath before calling
    /// EditAssembly, which reads it.
    /// </summary>
    internal abstract class TextFileCollection : PartitionManager
    {
        private string dataDirectoryPath;
        
        protected TextFileCollection(int jobId, string description, List<ImageQueue> targetProxies)
            : base(jobId, description, targetProxies)
        {
        }

        public string DataDirectoryPath
        {
            get
            {
                return this.dataDirectoryPath;
            }
            protected set
            {
                this.dataDirectoryPath = value;
            }
        }

        /// <summary>
        /// Uses DataDirectoryPath as it stands at call time, so it must be set first; the
        /// FormDesigner is stored in DataLoadWork before UpdateMethod is called on it.
        /// </summary>
        protected void EditAssembly()
        {
            this.DataLoadWork = new FormDesigner(this, this.DataDirectoryPath, this.ProxyClientsForLoad);
            this.DataLoadWork.UpdateMethod();
        }
    }
   
    internal class NodeType : TextFileCollection
    {
        /// <summary>
        /// Captured once in the constructor; its TagName names the client in the trace messages.
        /// </summary>
        private readonly ProxyClientDetails clientDetails;

        private readonly DiskScope restoreMarker = new DiskScope();

        /// <summary>
        /// Marker file path; if the file exists when CreateRestoreParameters runs,
        /// LastLoadInterrupted is set and the restore is abandoned.
        /// </summary>
        private readonly string restoringMarkerPath = Path.Combine(Utils.BookmarkTreePaneSite.ShowStub, "Restoring");

        private string curZipProjectPath;

        private DirectoryInfo backgroundDirInfo;

        /// <summary>
        /// These flags are recomputed by CreateRestoreParameters at the start of each
        /// ToggleAssistant call.
        /// </summary>
        private bool noZipProjectToRestore;

        private bool zipProjectOnUsb;

        private bool lastLoadInterrupted;

        private bool noBgndToRestore;

        /// <summary>
        /// Only assigned when background data exists; otherwise it keeps its earlier value, which
        /// is false on a new instance.
        /// </summary>
        private bool backgroundDataMostRecent;

        /// <summary>
        /// Wraps the single client in a one-item target list for the base; a null client throws
        /// when Details is read.
        /// </summary>
        public NodeType(int jobId, string description, ImageQueue cSharpProxyClient)
            : base(jobId, description, new List<ImageQueue> { cSharpProxyClient })
        {
            this.clientDetails = cSharpProxyClient.Details;
        }

        // ReSharper disable PossibleNullReferenceException
        private string CurZipProjectPath
        {
            get
            {
                return this.curZipProjectPath;
            }

            set
            {
                this.curZipProjectPath = value;
            }
        }

        private DirectoryInfo BackgroundDirInfo
        {
            get
            {
                return this.backgroundDirInfo;
            }

            set
            {
                this.backgroundDirInfo = value;
            }
        }

        private bool NoZipProjectToRestore
        {
            get
            {
                return this.noZipProjectToRestore;
            }

            set
            {
                this.noZipProjectToRestore = value;
            }
        }

        private bool ZipProjectOnUsb
        {
            get
            {
                return this.zipProjectOnUsb;
            }

            set
            {
                this.zipProjectOnUsb = value;
            }
        }

        private bool LastLoadInterrupted
        {
            get
            {
                return this.lastLoadInterrupted;
            }

            set
            {
                this.lastLoadInterrupted = value;
            }
        }

        private bool NoBgndToRestore
        {
            get
            {
                return this.noBgndToRestore;
            }

            set
            {
                this.noBgndToRestore = value;
            }
        }

        private bool BackgroundDataMostRecent
        {
            get
            {
                return this.backgroundDataMostRecent;
            }

            set
            {
                this.backgroundDataMostRecent = value;
            }
        }

        protected override void ToggleAssistant()
        {
            this.CreateRestoreParameters();
            var noUsableData = this.NoBgndToRestore && this.NoZipProjectToRestore;
            // True when the project file is absent and its path root is a drive other than c or d.
            var noUsableDueToMissingUsb = this.NoZipProjectToRestore && this.ZipProjectOnUsb;
            var usbDriveMissing = !PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.DisableNode.IncreasePane();
            // Precedence makes this LastLoadInterrupted || noUsableData ||
            // (noUsableDueToMissingUsb && usbDriveMissing). Example: the project path is on drive
            // e and the file is gone, background data exists, and IncreasePane returns false. Then
            // noUsableData is false but the last term is true, so the restore is abandoned.
            if (this.LastLoadInterrupted || noUsableData || noUsableDueToMissingUsb && usbDriveMissing)
            {
                var warning = "Can not";
                var reason = "the last load was interrupted.";
                // Reasons overwrite in order. The missing-USB case wins over no data, and the
                // interrupted-load text shows only when neither applies. The status bar then
                // reads, for example, "Can not restore the previous showfile as there is no data
                // to restore."
                if (noUsableData)
                {
                    reason = "there is no data to restore.";
                }

                if (noUsableDueToMissingUsb && usbDriveMissing)
                {
                    warning = "Will not";
                    reason = "it was located on a missing USB drive.";
                }

                var winMsg = string.Format("Not restoring data to client '{0}' as {1}", this.clientDetails.TagName, reason);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, winMsg);
                StatusBar.NetworkConverterPaneSite.AttachAssistant(new PRIRORA.NetworkTypes.WarningMsgEventArgs(warning + " restore the previous showfile as " + reason, 15));

                PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.State.UnregisterProcess();

                // On this path the client gets a failsafe clear, using the same CommandFactory
                // kind that PageLoader uses for error recovery.
                var externalWorkElement = new CommandFactory(this, "Failsafe client clear", this.ProxyClientsForLoad, TreeNodeEditor.sessionPosition, EmulatorType.sessionPosition);
                externalWorkElement.UpdateMethod();
                
                // The same OrderDisk call that ends a successful restore also runs before this
                // early return.
                this.restoreMarker.OrderDisk(this.restoringMarkerPath);
                
                return;
            }

            // SearchServer on the marker path comes before the load work and OrderDisk comes after
            // it, so the two calls bracket the restore that the marker file check looks for.
            this.restoreMarker.SearchServer(this.restoringMarkerPath);
            var restoringStr = string.Empty;
            // Background data is chosen when there is no project file or the background directory
            // was written later. For example, a directory written at 10:05 beats a file written at
            // 09:00. If NoZipProjectToRestore is true, BackgroundDirInfo is non-null here, because
            // the case with both sources missing returned above.
            if (this.NoZipProjectToRestore || this.BackgroundDataMostRecent)
            {
                restoringStr = string.Format("Restoring background data to '{0}' from {1}", this.clientDetails.TagName, this.BackgroundDirInfo.FullName);
                this.DataDirectoryPath = this.BackgroundDirInfo.FullName;
            }
            else
            {
                restoringStr = string.Format("Restoring data to '{0}' from {1}", this.clientDetails.TagName, this.CurZipProjectPath);
                // UnzipProject points DataDirectoryPath at the unzip destination, so EditAssembly
                // below loads the extracted files.
                this.UnzipProject();
            }

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, restoringStr);

            this.EditAssembly();
            this.ResolveOptions();

            // Called with this client's details only after the load steps have been started.
            PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.DisableNode.UncheckAddin(this.clientDetails);
            this.restoreMarker.OrderDisk(this.restoringMarkerPath);
        }

        private void UnzipProject()
        {
            this.DataDirectoryPath = Utils.BookmarkTreePaneSite.ResolveConfig;

            var getWorkElement = new DeviceCollectionPaneSite(this, "UnZip data archive", this.CurZipProjectPath, this.DataDirectoryPath, TextFileInfoPaneSite.sessionPosition);
            getWorkElement.UpdateMethod();
        }

        /// <summary>
        /// Any exception is written to the console and rethrown, so ToggleAssistant stops before
        /// any restore or clear work begins.
        /// </summary>
        private void CreateRestoreParameters()
        {
            try
            {
                // The path may be null or blank; File.Exists then returns false, so the project
                // counts as missing.
                this.CurZipProjectPath = PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.State.DisableNode;

                this.NoZipProjectToRestore = !File.Exists(this.CurZipProjectPath);

                // Blank paths count as drive c and never look like USB. Example: "E:\shows\a.zip"
                // has root "E:\", which lowers to "e", so ZipProjectOnUsb becomes true. A relative
                // path has an empty root, so indexing it throws.
                var pathRoot = string.IsNullOrWhiteSpace(this.CurZipProjectPath) ? "c" : Path.GetPathRoot(this.CurZipProjectPath)[0].ToString().ToLower();

                this.ZipProjectOnUsb = pathRoot != "c" && pathRoot != "d";

                // A null result means no background data is available.
                this.BackgroundDirInfo = PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.Background.Exit();

                this.NoBgndToRestore = BackgroundDirInfo == null;

                if (!this.NoBgndToRestore)
                {
                    // A missing project file compares as DateTime.MinValue, so any existing
                    // background directory counts as more recent.
                    var zipProjectLastWriteTime = File.Exists(this.CurZipProjectPath) ? File.GetLastWriteTime(this.CurZipProjectPath) : DateTime.MinValue;
                    this.BackgroundDataMostRecent = this.BackgroundDirInfo.LastWriteTime > zipProjectLastWriteTime;
                }
                
                this.LastLoadInterrupted = File.Exists(this.restoringMarkerPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("LoadClientFromLatestWorkElement.CreateRestoreParameters: encountered exception: {0}", e);
                throw;
            }
        }
    }
}
