/*
 * Saves all clients and then compresses the project temp directory into an archive file. Before
 * the base save runs, it queues the server's project notes for the file writer and, when the
 * live-family option is set, sets a compatibility comment on the zip. After the base save, legacy
 * panel folders are renamed, the zip runs, and the client restore information's options are
 * reduced.
 */
using System;
using System.IO;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class NetworkStackOutlineAttribute : DriveDesignerOutlineAttribute
    {
        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public NetworkStackOutlineAttribute(int id, string description, string archiveFile, System.Collections.Generic.List<ProxyClient> clients) : base(id,
            description, clients)
        {
            archivePath = archiveFile;
            zipElement = new ZipWorkElement(this, "Zip saved data to archive", archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", System.Diagnostics.SourceLevels.Error);
        protected override void DoTheWork()
        {
            // Notes must be queued before base.DoTheWork, which runs the file writer that consumes
            // them.
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }
            base.DoTheWork();
            // Renaming happens after the save and before zipping, so the archive holds the new
            // folder names.
            ConvertLegacyDirectoryNames();
            zipElement.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.ReduceOptions();
        }

        private void ConvertLegacyDirectoryNames()
        {
            string[] legacyNames = {"FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2"};
            foreach (string name in legacyNames)
            {
                // Each name is tried separately, so a failure on one is logged and the rest are
                // still checked.
                try
                {
                    string legacyPath = Path.Combine(SystemFilePaths.ProjectTempDir, name);
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,"Checking for {0}", legacyPath);
                    if (Directory.Exists(legacyPath))
                    {
                        string newPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + name);
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,"Moving {0} to {1} because no matching proxy was found", legacyPath, newPath);
                        // For example, TempDir/FrontPanel1 becomes TempDir/RemoteFrontPanel1;
                        // Directory.Move throws if the target already exists.
                        Directory.Move(legacyPath, newPath);
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,"ConvertLegacyDirectoryNames threw {0}", ex);
                }
            }
        }

    }
    
}
