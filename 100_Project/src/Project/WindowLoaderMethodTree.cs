/*
 * Saves all the given clients into the project temp directory, then compresses that directory into
 * an archive at archivePath. Before the shared save it queues the server's project notes, and it
 * sets a zip comment when Options.IsLiveFamily is set. After the save, legacy client folders are
 * renamed with a Remote prefix, the zip runs, and the restore-info directory is disabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class WindowLoaderMethodTree : DialogTokenMethodTree
    {
        private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        private readonly string archivePath;

        private readonly ZipWorkElement zipElement;

        public WindowLoaderMethodTree(int id, string description, string archivePath, List<ProxyClient> clients)
          : base(id, description, clients)
        {
            this.archivePath = archivePath;
            this.zipElement = new ZipWorkElement(this, "Zip saved data to archive", this.archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        protected override void DoTheWork()
        {
            // This is called before base.DoTheWork, so the notes wrapper is already in the
            // file-save input when that element runs.
            OrderDomain(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            if (Options.Options.IsLiveFamily)
            {
                this.zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }
            base.DoTheWork();
            // The renaming must come after the save writes its folders and before zipping, so the
            // archive contains the new names.
            ConvertLegacyDirectoryNames();
            this.zipElement.Run();
            // This runs last, once the archive has been written.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.DisableDirectory();
        }

        private void ConvertLegacyDirectoryNames()
        {
            string[] legacyClientNames = new string[4] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
            foreach (string clientName in legacyClientNames)
            {
                try
                {
                    string legacyPath = Path.Combine(SystemFilePaths.ProjectTempDir, clientName);
                    TraceLog.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", (object)legacyPath);
                    if (Directory.Exists(legacyPath))
                    {
                        // For example, a FrontPanel1 folder becomes RemoteFrontPanel1 in the same
                        // temp directory.
                        string newPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + clientName);
                        TraceLog.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", (object)legacyPath, (object)newPath);
                        // Throws if the target folder already exists; the catch then logs it and
                        // the remaining renames go on.
                        Directory.Move(legacyPath, newPath);
                    }
                }
                catch (Exception ex)
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", (object)ex);
                }
            }
        }
    }
}
