/*
 * Restores one client's previous showfile from either the server's background directory or the
 * current zip project. UpdatePath first collects the facts in CreateRestoreParameters. It then
 * either skips the restore with a warning and a failsafe clear, or points DataDirectoryPath at the
 * background directory or at an unzipped copy of the archive. After that it continues with
 * DisconnectPath and ReplaceDevice. workElementSequence is given a marker path before the restore
 * and again at each exit, and finding that marker at the start counts as an interrupted last load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.IO;

namespace Project
{
    /// <summary>
    /// This class is used to restore the previous showfile to a client.
    /// </summary>
    internal class LoadClientFromLatestWorkElement : PathFactory
    {
        #region Private fields
        /// <summary>
        /// Taken from the proxy client at construction; supplies the tag name for messages and is
        /// passed to SaveStub.ShowDatabase after a restore.
        /// </summary>
        private readonly ProxyClientDetails clientDetails;
        private string curZipProjectPath;
        private DirectoryInfo backgroundDirInfo;
        private bool noZipProjectToRestore;
        private bool zipProjectOnUSB;
        private bool lastLoadInterrupted;
        private bool noBgndToRestore;
        private bool backgroundDataMostRecent;
        private readonly DialogCollection workElementSequence =
            new DialogCollection();
        /// <summary>
        /// Marker path whose existence CreateRestoreParameters reads as an interrupted last load.
        /// </summary>
        private readonly string indFileName =
            Path.Combine(BitmapEventArgsAspectToken.ListPane, "Restoring");
        #endregion // Private fields

        #region Constructor
        /// <summary>
        /// Constructs a new LoadClientFromLatestWorkElement.
        /// </summary>
        public LoadClientFromLatestWorkElement(
            int jobId,
            string description,
            ControlManager proxyClient)
            : base(
                jobId,
                description,
                new List<ControlManager>(new[] { proxyClient }))
        {
            // A null proxyClient throws here, as Details is read.
            this.clientDetails = proxyClient.Details;
        }
        #endregion // Constructor

        #region Private properties
        private string CurZipProjectPath
        {
            get { return curZipProjectPath; }
            set { curZipProjectPath = value; }
        }
        private DirectoryInfo BackgroundDirInfo
        {
            get { return backgroundDirInfo; }
            set { backgroundDirInfo = value; }
        }
        private bool NoZipProjectToRestore
        {
            get { return noZipProjectToRestore; }
            set { noZipProjectToRestore = value; }
        }
        private bool ZipProjectOnUsb
        {
            get { return zipProjectOnUSB; }
            set { zipProjectOnUSB = value; }
        }
        private bool LastLoadInterrupted
        {
            get { return lastLoadInterrupted; }
            set { lastLoadInterrupted = value; }
        }
        private bool NoBgndToRestore
        {
            get { return noBgndToRestore; }
            set { noBgndToRestore = value; }
        }
        private bool BackgroundDataMostRecent
        {
            get { return backgroundDataMostRecent; }
            set { backgroundDataMostRecent = value; }
        }
        #endregion // Private properties

        #region Overridden base member functions

        protected override void UpdatePath()
        {
            CreateRestoreParameters();
            // Restoring is impossible only when both the background directory and the zip file are
            // missing.
            bool cantRestoreAtAll = NoBgndToRestore && NoZipProjectToRestore;
            // The zip is missing and its path lies on a drive other than c or d.
            bool zipCantBeFound = NoZipProjectToRestore && ZipProjectOnUsb;
            // The USB case skips the restore only on a controller, which is when ToggleDevice on
            // the server's SaveStub returns false.
            bool isController = Singleton<TreeNodeManager>.Instance.Server.SaveStub.ToggleDevice() == false;

            // Example: an interrupted last load skips the restore even when data exists. A missing
            // zip on drive e with background data present skips only on a controller; on other
            // stations the background directory is restored instead.
            if (LastLoadInterrupted || cantRestoreAtAll || (zipCantBeFound && isController))
            {
                #region Error recovery
                const string msg = "Not restoring data to client '{0}' as {1}";
                string why = "the last load was interrupted.";
                string howmuch = "Can not";
                // Reasons are overwritten in order, so the USB reason wins over no data, which
                // wins over the interrupted load.
                if (cantRestoreAtAll)
                {
                    why = "there is no data to restore.";
                }

                // The USB reason is given only when the USB case itself skipped the restore.
                if (zipCantBeFound && isController)
                {
                    howmuch = "Will not";
                    why = "it was located on a missing USB drive.";
                }
                var warningMessage = String.Format(msg, clientDetails.TagName, why);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, warningMessage);
                StatusBar.VectorEditorAspectToken.UncheckAction(
                    new WarningMsgEventArgs(string.Format("{0} restore the previous showfile as {1}", howmuch, why), 15));

                Singleton<TreeNodeManager>.Instance.Server.State.QuoteStub();
                // Instead of a restore, a clear of ProxyClientsForLoad is built as a child of this
                // element; the method then returns without DisconnectPath or ReplaceDevice.
                var reClear = new DeploymentLayout(this, "Failsafe client clear", ProxyClientsForLoad, EditorEditor.activeFont, SelectionEventArgs.activeFont);
                reClear.IncreaseStore();
                // Don't try to restore when something went wrong before
                workElementSequence.BatchBuildTemplate(indFileName);
                return;
            }
            #endregion // Error recovery

            workElementSequence.PublishClient(indFileName);

            string trcMsg = "";
            // Background data is used when there is no zip or when the background directory was
            // written after the zip; otherwise the zip is unpacked.
            if (NoZipProjectToRestore || BackgroundDataMostRecent)
            {
                trcMsg = String.Format(
                    "Restoring background data to '{0}' from {1}", clientDetails.TagName,
                    BackgroundDirInfo.FullName);
                DataDirectoryPath = BackgroundDirInfo.FullName;
            }
            else
            {
                trcMsg = String.Format(
                    "Restoring data to '{0}' from {1}", clientDetails.TagName,
                    CurZipProjectPath);
                UnzipDataArchive();
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, trcMsg);
            DisconnectPath();
            ReplaceDevice();

            Singleton<TreeNodeManager>.Instance.Server.SaveStub.ShowDatabase(clientDetails);

            workElementSequence.BatchBuildTemplate(indFileName);
        }

        private void UnzipDataArchive()
        {
            // The archive is unpacked into the fixed UncheckEmulator location, which then becomes
            // the directory restored from.
            DataDirectoryPath = BitmapEventArgsAspectToken.UncheckEmulator;

            var unzip = new ControlStackAspectToken(this, "UnZip data archive", CurZipProjectPath, DataDirectoryPath, ConnectionInfo.activeFont);
            unzip.IncreaseStore();
        }

        /// <summary>
        /// Sets-up the parameters for the data restore.
        /// </summary>
        private void CreateRestoreParameters()
        {
            try
            {
                CurZipProjectPath = Singleton<TreeNodeManager>.Instance.Server.State.SaveStub;
                NoZipProjectToRestore = !File.Exists(curZipProjectPath);
                // An empty or whitespace path counts as drive c; otherwise the first character of
                // the path root is taken in lower case, so E:\proj.zip gives e. A relative path
                // has an empty root and throws here.
                var driveLetter = String.IsNullOrWhiteSpace(curZipProjectPath) ? "c" : Path.GetPathRoot(curZipProjectPath)[0].ToString().ToLower();
                // Any drive but c or d is treated as USB.
                ZipProjectOnUsb = (driveLetter != "c" && driveLetter != "d");
                BackgroundDirInfo = Singleton<TreeNodeManager>.Instance.Server.Background.ExtractTextFile();
                NoBgndToRestore = (BackgroundDirInfo == null);
                if (!NoBgndToRestore)
                {
                    // A missing zip dates to MinValue, so any existing background directory counts
                    // as more recent.
                    var zipDateTime = File.Exists(curZipProjectPath) ? File.GetLastWriteTime(curZipProjectPath) : DateTime.MinValue;
                    BackgroundDataMostRecent = BackgroundDirInfo.LastWriteTime > zipDateTime;
                }
                LastLoadInterrupted = File.Exists(indFileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadClientFromLatestWorkElement.CreateRestoreParameters: encountered exception: {0}", ex);
                // Rethrown after logging to the console, so UpdatePath stops before choosing any
                // restore path.
                throw;
            }
        }
        #endregion // Overridden base member functions
    }
}
